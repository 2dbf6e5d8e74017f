/*
 * Code-behind for a XAML-compiled page whose constructor loads the markup, then calls
 * ApplyItemTemplates.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloodGlucosePage : ContentPage
    {
        public BloodGlucosePage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the XAML-defined elements already exist.
            ApplyItemTemplates();
        }
    }
}
