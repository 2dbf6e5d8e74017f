// Stands in for Rg.Plugins.Popup's PopupPage: a content page shown over the current page, with its padding, background-click rule and animation.
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Nothing here reads it, so a background tap closes nothing, whereas the library pops the
        /// page when it is true.
        /// </summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true,
                propertyChanged: (b, o, n) => ((PopupPage)b).ForceLayout());

        /// <summary>
        /// Nothing here fills it, so it stays zero unless set, whereas the library's renderers set
        /// it from the system bars.
        /// </summary>
        public static readonly BindableProperty SystemPaddingProperty =
            BindableProperty.Create(nameof(SystemPadding), typeof(Thickness), typeof(PopupPage), default(Thickness),
                propertyChanged: (b, o, n) => ((PopupPage)b).ForceLayout());

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public PopupPage()
        {
            BackgroundColor = Color.FromHex("#80000000");
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public Thickness SystemPadding
        {
            get => (Thickness)GetValue(SystemPaddingProperty);
            set => SetValue(SystemPaddingProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (HasSystemPadding)
            {
                var p = SystemPadding;
                x += p.Left;
                y += p.Top;
                width -= p.HorizontalThickness;
                height -= p.VerticalThickness;
            }
            base.LayoutChildren(x, y, width, height);
        }
    }
}
