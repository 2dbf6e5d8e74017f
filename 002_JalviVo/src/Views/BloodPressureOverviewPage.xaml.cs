using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The blood pressure section of the dashboard: shortcuts and the five latest readings; the
    /// view model is autowired by Prism.
    /// </summary>
    public partial class BloodPressureOverviewPage : ContentPage
    {
        public BloodPressureOverviewPage()
        {
            InitializeComponent();
        }
    }
}
