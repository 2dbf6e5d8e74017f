using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// Shows the validation messages that AllErrors holds for PropertyName, one a line, and is
    /// hidden while there are none.
    /// </summary>
    public class ErrorIndicator : ContentView
    {
        public static readonly BindableProperty AllErrorsProperty =
            BindableProperty.Create(nameof(AllErrors), typeof(Dictionary<string, List<string>>), typeof(ErrorIndicator),
                                    propertyChanged: (bindable, oldValue, newValue) => ((ErrorIndicator)bindable).Refresh());

        public static readonly BindableProperty PropertyNameProperty =
            BindableProperty.Create(nameof(PropertyName), typeof(string), typeof(ErrorIndicator),
                                    propertyChanged: (bindable, oldValue, newValue) => ((ErrorIndicator)bindable).Refresh());

        private readonly Label _messages = new Label { TextColor = Color.Red, FontSize = 12 };
        private INotifyDataErrorInfo _errorSource;

        public ErrorIndicator()
        {
            Content = _messages;
            Refresh();
        }

        public Dictionary<string, List<string>> AllErrors
        {
            get { return (Dictionary<string, List<string>>)GetValue(AllErrorsProperty); }
            set { SetValue(AllErrorsProperty, value); }
        }

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        /// <summary>
        /// ValidationBase changes its Errors dictionary in place, and a binding that passes the
        /// same dictionary again does not count as a change, so the view model's ErrorsChanged
        /// triggers the refresh.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_errorSource != null)
            {
                _errorSource.ErrorsChanged -= OnErrorsChanged;
            }

            _errorSource = BindingContext as INotifyDataErrorInfo;
            if (_errorSource != null)
            {
                _errorSource.ErrorsChanged += OnErrorsChanged;
            }

            Refresh();
        }

        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            _messages.Text = Converters.GetErrorMessageConverter.MessagesFor(AllErrors, PropertyName);
            IsVisible = _messages.Text != null;
        }
    }
}
