using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// Checkout step: choosing the delivery address, or adding or editing one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectUserAddressPage : ContentPage
    {
        public SelectUserAddressPage()
        {
            InitializeComponent();
        }
    }
}
