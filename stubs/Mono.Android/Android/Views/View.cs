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
        public int Id { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public TextAlignment TextAlignment { get; set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup() { }
        public ViewGroup(Android.Content.Context context) : base(context) { }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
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
        public IMenuItem Add(string title) { var item = new MenuItem(_items.Count, title); _items.Add(item); return item; }
        public void Clear() => _items.Clear();

        class MenuItem : Java.Lang.Object, IMenuItem
        {
            public MenuItem(int id, string title) { ItemId = id; Title = title; }
            public int ItemId { get; }
            public string Title { get; }
            public Android.Graphics.Drawables.Drawable Icon { get; private set; }
            public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }
}
