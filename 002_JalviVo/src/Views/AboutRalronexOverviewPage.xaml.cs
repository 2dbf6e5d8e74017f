/*
 * Code-behind for a Xamarin.Forms page whose content is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AboutRalronexOverviewPage : ContentPage
	{
		public AboutRalronexOverviewPage ()
		{
			// Builds the XAML-declared elements; they are unavailable before this call.
			InitializeComponent ();
		}
	}
}
