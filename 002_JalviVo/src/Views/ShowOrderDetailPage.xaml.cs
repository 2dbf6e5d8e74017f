using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// One order with its rows, status and payment, and re-ordering it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowOrderDetailPage : ContentPage
    {
        public ShowOrderDetailPage()
        {
            InitializeComponent();
        }
    }
}
