using Android.Content;
using Android.Graphics;
using Android.Views;

namespace JalviVo.Droid.Services
{
    /// <summary>
    /// A menu item icon with a short text badge drawn over the item's own icon.
    /// </summary>
    public class BadgeDrawable : Android.Graphics.Drawables.Drawable
    {
        public BadgeDrawable(Android.Graphics.Drawables.Drawable icon, string text, Color backgroundColor, Color textColor)
        {
            Icon = icon;
            Text = text;
            BackgroundColor = backgroundColor;
            TextColor = textColor;
        }

        public Android.Graphics.Drawables.Drawable Icon { get; }

        public string Text { get; }

        public Color BackgroundColor { get; }

        public Color TextColor { get; }

        public static void SetBadgeText(Context context, IMenuItem menuItem, string text, Color backgroundColor, Color textColor)
        {
            // A badge already on the item is replaced, not stacked.
            var icon = menuItem.Icon is BadgeDrawable badge ? badge.Icon : menuItem.Icon;
            menuItem.SetIcon(new BadgeDrawable(icon, text, backgroundColor, textColor));
        }
    }
}
