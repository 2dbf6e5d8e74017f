/*
 * Draws a text badge on one toolbar menu item chosen by index. The work is posted to the main
 * thread because it touches views, and it uses the current activity's toolbar with id Toolbar.
 */
using Android.App;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XF = Xamarin.Forms;

namespace JalviVo.Droid.Services
{
    public class ToolbarItemBadgeService : JalviVo.Services.Interfaces.IToolbarItemBadgeService
    {
        #region Public Methods 
        public void SetBadge(XF.Page page, XF.ToolbarItem item, int toolbarItemIndex, string value, XF.Color backgroundColor, XF.Color textColor)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var activity = Xamarin.Essentials.Platform.CurrentActivity;
                var toolbar = activity.FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.Toolbar);

                // Does nothing when there is no toolbar, when the value is null or empty, or when
                // the index is out of range. For example, index 2 on a menu with 2 items is
                // skipped.
                if (toolbar != null && !string.IsNullOrEmpty(value) && toolbar.Menu.Size() > toolbarItemIndex)
                {
                    global::Android.Views.IMenuItem menuItem = toolbar.Menu.GetItem(toolbarItemIndex);
                    BadgeDrawable.SetBadgeText(Xamarin.Essentials.Platform.CurrentActivity, menuItem, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                }
            });
        }
        #endregion
    }
}
