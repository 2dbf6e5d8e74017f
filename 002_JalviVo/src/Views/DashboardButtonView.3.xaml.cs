using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DashboardButtonView : ContentView
	{
		public DashboardButtonView ()
		{
            // Named XAML elements stay null until this builds the layout.
            InitializeComponent ();
		}
	}
}
