/*
 * Code-behind for a Xamarin.Forms page whose layout lives in XAML.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class CheckoutBasketPage : ContentPage
    {
        public CheckoutBasketPage()
        {
            // Builds the controls declared in this page's XAML.
            InitializeComponent();
        }
    }
}
