/*
 * A popup page whose content comes from its XAML layout, compiled at build time.
 */
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleSearchPage : PopupPage
    {
        public ArticleSearchPage()
        {
            // Builds the controls declared in the paired XAML file; without this call the popup
            // stays empty.
            InitializeComponent();
        }
    }
}
