/*
 * Code-behind for a Xamarin.Forms page whose content is declared in XAML.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class HomePage : ContentPage
    {

        public HomePage()
        {
            // Builds the XAML-declared controls, so it must run before any of them are used.
            InitializeComponent();

        }
    }
}
