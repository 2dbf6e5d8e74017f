/*
 * Content page with no logic of its own beyond loading its XAML layout, which is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BloodGlucoseChartsPage : ContentPage
    {
        public BloodGlucoseChartsPage()
        {
            // Builds the controls declared in XAML, so it must run before any of them are used.
            InitializeComponent();
        }
    }
}
