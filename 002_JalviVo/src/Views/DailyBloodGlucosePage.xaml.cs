/*
 * Puts focus on the test date picker whenever this page appears.
 */
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        protected override void OnAppearing()
        {
            // OnAppearing also runs when navigation returns here, so focus resets.
            TestDatePicker.Focus();
        }

    }
}
