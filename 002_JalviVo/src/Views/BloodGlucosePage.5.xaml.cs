using Xamarin.Forms;

namespace JalviVo.Views
{
	public partial class BloodGlucosePage : ContentPage
	{
		/// <summary>
		/// Code-behind for the list page; the XAML binds row taps and delete buttons to the list
		/// view's BindingContext commands.
		/// </summary>
		public BloodGlucosePage()
		{
			InitializeComponent();
		}
	}
}
