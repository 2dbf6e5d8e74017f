/*
 * Code-behind for a popup page (Rg.Plugins.Popup) that only loads its compiled XAML layout.
 */
using JalviVo.ViewModels;

using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationMessagePage : PopupPage
    {
        /// <summary>
        /// InitializeComponent builds the XAML-declared controls before they are used.
        /// </summary>
        public NotificationMessagePage() => InitializeComponent();
    }
}
