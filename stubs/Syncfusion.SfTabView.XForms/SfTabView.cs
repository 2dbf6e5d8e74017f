// Stands in for Syncfusion's tab view (Syncfusion.SfTabView.XForms): a layout of tab items where only the selected one is visible.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>
    /// Tab view that lays every visible item over its whole area and shows only the item at
    /// SelectedIndex. Visibility is reset whenever an item is added or removed and whenever the
    /// index changes. Unlike Syncfusion's control, this stub draws no tab headers.
    /// </summary>
    public enum TabDisplayMode
    {
        Text
    }

    public enum TabHeaderPosition
    {
        Top,
        Bottom
    }

    public enum SelectionIndicatorPosition
    {
        Top
    }

    public class SfTabView : Layout<SfTabItem>
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfTabView)b).ShowSelected());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public IList<SfTabItem> Items => Children;

        public TabDisplayMode DisplayMode { get; set; }

        public TabHeaderPosition TabHeaderPosition { get; set; }

        public Color TabHeaderBackgroundColor { get; set; } = Color.Default;

        public int VisibleHeaderCount { get; set; }

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        protected override void OnAdded(SfTabItem view)
        {
            base.OnAdded(view);
            ShowSelected();
        }

        protected override void OnRemoved(SfTabItem view)
        {
            base.OnRemoved(view);
            ShowSelected();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            foreach (var item in Children)
            {
                if (item.IsVisible)
                {
                    LayoutChildIntoBoundingRegion(item, new Rectangle(x, y, width, height));
                }
            }
        }

        private void ShowSelected()
        {
            for (var i = 0; i < Children.Count; i++)
            {
                Children[i].IsVisible = i == SelectedIndex;
            }
        }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }

        public string TitleFontFamily { get; set; }

        public Color SelectionColor { get; set; } = Color.Default;
    }

    public class SelectionIndicatorSettings
    {
        public SelectionIndicatorPosition Position { get; set; }

        public double StrokeThickness { get; set; }

        public Color Color { get; set; } = Color.Default;
    }
}
