using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The full list of the user's blood pressure readings; the view model is autowired by Prism.
    /// </summary>
    public partial class BloodPressurePage : ContentPage
    {
        public BloodPressurePage()
        {
            InitializeComponent();
        }
    }
}
