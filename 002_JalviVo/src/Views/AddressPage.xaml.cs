using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// The user's saved postal addresses: adding, editing and deleting them.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressPage : ContentPage
    {
        public AddressPage()
        {
            InitializeComponent();
        }
    }
}
