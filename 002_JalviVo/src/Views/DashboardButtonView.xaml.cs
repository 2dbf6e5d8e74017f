using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class DashboardButtonView : ContentView
    {
        public DashboardButtonView()
        {
            // Loads the XAML layout; named child elements stay null until then.
            InitializeComponent();
        }
    }
}
