using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The full list of the user's weights; the view model is autowired by Prism.
    /// </summary>
    public partial class WeightPage : ContentPage
    {
        public WeightPage()
        {
            InitializeComponent();
        }
    }
}
