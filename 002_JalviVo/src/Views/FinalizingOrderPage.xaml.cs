/*
 * Xamarin.Forms page whose content is defined in its paired XAML.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class FinalizingOrderPage : ContentPage
    {
        public FinalizingOrderPage()
        {
            // Builds the XAML layout; without this call the page renders empty.
            InitializeComponent();
        }
    }
}
