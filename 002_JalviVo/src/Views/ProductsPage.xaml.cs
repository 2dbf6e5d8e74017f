using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    /// <summary>
    /// The products that can be ordered; a tap opens one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsPage : ContentPage
    {
        public ProductsPage()
        {
            InitializeComponent();
        }
    }
}
