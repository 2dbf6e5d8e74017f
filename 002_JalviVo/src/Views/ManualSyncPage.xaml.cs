using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// Shows the progress of a sync the user started; it closes itself when the sync ends.
    /// </summary>
    public partial class ManualSyncPage : ContentPage
    {
        public ManualSyncPage()
        {
            InitializeComponent();
        }
    }
}
