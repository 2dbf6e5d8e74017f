
/*
 * Code-behind for a Xamarin.Forms page whose layout comes from XAML.
 */
using Xamarin.Forms;

namespace JalviVo.Views.Forms
{
    public partial class BloodGlucosePage : ContentPage
    {
        public BloodGlucosePage()
        {
            // Loads the XAML-defined controls; run this before accessing them.
            InitializeComponent();
        }
    }
}
