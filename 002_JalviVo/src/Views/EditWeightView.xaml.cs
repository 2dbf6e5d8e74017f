/*
 * Code-behind for a reusable Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using JalviVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditWeightView : ContentView
    {
        public EditWeightView()
        {
            // Builds the XAML-declared elements, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
