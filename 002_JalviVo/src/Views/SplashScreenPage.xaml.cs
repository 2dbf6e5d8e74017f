/*
 * Code-behind for a XAML content page compiled at build time; the constructor only builds its
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreenPage : ContentPage
    {
        public SplashScreenPage()
        {
            InitializeComponent();
        }
    }
}
