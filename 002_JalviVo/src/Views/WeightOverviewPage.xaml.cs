using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The weight section of the dashboard: shortcuts and the five latest weights; the view model
    /// is autowired by Prism.
    /// </summary>
    public partial class WeightOverviewPage : ContentPage
    {
        public WeightOverviewPage()
        {
            InitializeComponent();
        }
    }
}
