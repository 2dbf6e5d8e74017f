/*
 * Four single-character entries form a verification code. The bindable VerificationCode property
 * spreads a numeric string across the entries when it is set. Typing into the entries moves focus
 * forward, and once all four are non-blank the view joins them into VerificationCode and raises
 * VerificationCodeCompleted. Changes to IsEnabled are passed on to every entry.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerificationCodeView
    {
        public event EventHandler VerificationCodeCompleted;
        /// <summary>
        /// TwoWay is the default binding mode, so a code joined from the entries flows back to a
        /// bound source without extra setup.
        /// </summary>
        public static readonly BindableProperty VerificationCodeProperty =
            BindableProperty.Create(propertyName: "VerificationCode",
                                    returnType: typeof(string),
                                    declaringType: typeof(VerificationCodeView),
                                    defaultValue: default(string),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: VerificationCodePropertyChanged);

        public VerificationCodeView()
        {
            InitializeComponent();
        }

        static void VerificationCodePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as VerificationCodeView;

            var newVal = newValue as string;
            // Null clears all four entries. Any other string that int.TryParse rejects, including
            // an empty string, leaves the entries unchanged.
            if (newVal is null)
            {
                control.FirstEntry.Text = string.Empty;
                control.SecondEntry.Text = string.Empty;
                control.ThirdEntry.Text = string.Empty;
                control.FourthEntry.Text = string.Empty;
                return;
            }
            if (int.TryParse(newVal, out _))
            {
                // Only the first four characters are used, and a short string leaves the later
                // entries as they were. For example, "12" sets the first two entries and keeps the
                // previous third and fourth.
                if (newVal.Length > 0)
                {
                    control.FirstEntry.Text = newVal[0].ToString();
                }

                if (newVal.Length > 1)
                {
                    control.SecondEntry.Text = newVal[1].ToString();
                }

                if (newVal.Length > 2)
                {
                    control.ThirdEntry.Text = newVal[2].ToString();
                }

                if (newVal.Length > 3)
                {
                    control.FourthEntry.Text = newVal[3].ToString();
                }
            }
        }

        public string VerificationCode
        {
            get => (string)GetValue(VerificationCodeProperty);
            set
            {
                // An ordinally equal value returns early, so no SetValue or OnPropertyChanged call
                // happens.
                if (string.Equals(VerificationCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(VerificationCodeProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = default)
        {
            base.OnPropertyChanged(propertyName);

            // Keeps every entry's enabled state in step with the view's IsEnabled.
            if (propertyName == nameof(IsEnabled))
            {
                FirstEntry.IsEnabled = IsEnabled;
                SecondEntry.IsEnabled = IsEnabled;
                ThirdEntry.IsEnabled = IsEnabled;
                FourthEntry.IsEnabled = IsEnabled;
            }
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus moves on only when the new text is non-blank. The fourth entry has no next
            // entry to focus.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                if (sender == FirstEntry)
                {
                    SecondEntry.Focus();
                }
                else if (sender == SecondEntry)
                {
                    ThirdEntry.Focus();
                }
                else if (sender == ThirdEntry)
                {
                    FourthEntry.Focus();
                }
            }

            // The completeness check runs on every text change, so editing an entry after
            // completion rebuilds the code and raises the event again. For example, entries 1, 2,
            // 3, 4 give "1234".
            if (!string.IsNullOrWhiteSpace(FirstEntry.Text) &&
                !string.IsNullOrWhiteSpace(SecondEntry.Text) &&
                !string.IsNullOrWhiteSpace(ThirdEntry.Text) &&
                !string.IsNullOrWhiteSpace(FourthEntry.Text))
            {
                VerificationCode = $"{FirstEntry.Text}{SecondEntry.Text}{ThirdEntry.Text}{FourthEntry.Text}";
                VerificationCodeCompleted?.Invoke(this, new EventArgs());
            }
        }
    }
}
