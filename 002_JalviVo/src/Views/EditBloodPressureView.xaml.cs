/*
 * Code-behind for a content view compiled from XAML; its constructor only loads the layout
 * declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBloodPressureView : ContentView
    {
        public EditBloodPressureView()
        {
            // Builds the XAML-declared controls, so named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
