// Stands in for android.view View/ViewGroup, IMenu/IMenuItem and android.graphics.drawable.Drawable.
using System.Collections.Generic;

namespace Android.Views
{
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    public class View : Java.Lang.Object
    {
        public View() { }
        public View(Android.Content.Context context) { Context = context; }

        public Android.Content.Context Context { get; }
        public TextAlignment TextAlignment { get; set; }

        /// <summary>
        /// The padding is discarded in this stub; an Android view keeps it and uses it in layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Android.Content.Context context) : base(context) { }
    }

    public interface IMenuItem
    {
        Android.Graphics.Drawables.Drawable Icon { get; }
        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem Add(string title);
        void Clear();
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> _items = new List<IMenuItem>();

        public int Size() => _items.Count;
        public IMenuItem GetItem(int index) => _items[index];
        /// <summary>
        /// The title is dropped, so an item here holds only an icon, while an Android menu item
        /// keeps its title.
        /// </summary>
        public IMenuItem Add(string title) { var item = new MenuItem(); _items.Add(item); return item; }
        public void Clear() => _items.Clear();

        class MenuItem : Java.Lang.Object, IMenuItem
        {
            public Android.Graphics.Drawables.Drawable Icon { get; private set; }
            public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}
