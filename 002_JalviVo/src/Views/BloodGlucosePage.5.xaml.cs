using Xamarin.Forms;

namespace JalviVo.Views
{
	public partial class BloodGlucosePage : ContentPage
	{
	}
}
