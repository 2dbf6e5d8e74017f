using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// The user's finalized orders; a tap opens one, and any can be ordered again.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersPage : ContentPage
    {
        public OrdersPage()
        {
            InitializeComponent();
        }
    }
}
