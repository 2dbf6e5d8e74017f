using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// Lists the catalogue's devices of one type, filtered by brand and model, and adds the chosen
    /// one to the user's devices.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMedicalDevicePage : ContentPage
    {
        public AddMedicalDevicePage()
        {
            InitializeComponent();
        }
    }
}
