// Stands in for Syncfusion's list view (Syncfusion.SfListView.XForms): a layout whose children are rows built from ItemsSource and templates; RaiseItemTapped taps a row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// Every row view is a child that is measured and laid out at once, with no scrolling and no
    /// view reuse. Syncfusion's list view scrolls and recycles the rows it shows.
    /// </summary>
    public class SfListView : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged());

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));

        private readonly List<Row> _rows = new List<Row>();
        private readonly List<object> _selected = new List<object>();
        private global::Syncfusion.DataSource.DataSource _dataSource;
        private DataTemplate _itemTemplate;
        private DataTemplate _groupHeaderTemplate;
        private DataTemplate _selectedItemTemplate;
        private bool _loaded;

        public SfListView()
        {
            DataSource = new global::Syncfusion.DataSource.DataSource();
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ListViewLoadedEventArgs> Loaded;

        public event EventHandler<GroupExpandCollapseChangingEventArgs> GroupExpanding;

        public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupExpanded;

        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => _itemTemplate;
            set
            {
                _itemTemplate = value;
                Rebuild();
            }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => _groupHeaderTemplate;
            set
            {
                _groupHeaderTemplate = value;
                Rebuild();
            }
        }

        public DataTemplate SelectedItemTemplate
        {
            get => _selectedItemTemplate;
            set
            {
                _selectedItemTemplate = value;
                Rebuild();
            }
        }

        public global::Syncfusion.DataSource.DataSource DataSource
        {
            get => _dataSource;
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.Changed -= OnDataSourceChanged;
                }
                _dataSource = value ?? new global::Syncfusion.DataSource.DataSource();
                _dataSource.Changed += OnDataSourceChanged;
                Rebuild();
            }
        }

        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;

        public TouchGesture SelectionGesture { get; set; } = TouchGesture.Tap;

        /// <summary>
        /// Only stored: no row is highlighted when it is selected, unlike in Syncfusion's list
        /// view.
        /// </summary>
        public Color SelectionBackgroundColor { get; set; } = Color.Default;

        public AutoFitMode AutoFitMode { get; set; } = AutoFitMode.None;

        public Orientation Orientation { get; set; } = Orientation.Vertical;

        public double ItemSize { get; set; } = 40;

        public Thickness ItemSpacing { get; set; }

        public bool IsScrollBarVisible { get; set; } = true;

        /// <summary>
        /// IsStickyGroupHeader is only stored here, so headers never stick while scrolling.
        /// </summary>
        public bool AllowGroupExpandCollapse { get; set; }

        public bool IsStickyGroupHeader { get; set; }

        /// <summary>
        /// The swipe settings and LeftSwipeTemplate are only stored. Rows never swipe here, while
        /// Syncfusion's list view swipes them when AllowSwiping is true.
        /// </summary>
        public bool AllowSwiping { get; set; }

        public double SwipeThreshold { get; set; }

        public double SwipeOffset { get; set; }

        public DataTemplate LeftSwipeTemplate { get; set; }

        // Does what a tap on the row of the item (or on the header of a GroupResult) does: raises
        // ItemTapped and TapCommand, selects the record as SelectionMode says, toggles the group.
        public void RaiseItemTapped(object item)
        {
            var row = _rows.FirstOrDefault(r => Equals(r.Data, item));
            if (row == null)
            {
                throw new ArgumentException("The item is not shown by this list view.", nameof(item));
            }
            var args = new ItemTappedEventArgs(row.Type, row.Data);
            ItemTapped?.Invoke(this, args);
            var command = TapCommand;
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
            if (row.Type == ItemType.Record)
            {
                Select(row.Data);
            }
            else if (AllowGroupExpandCollapse)
            {
                var group = (GroupResult)row.Data;
                if (group.IsExpanded)
                {
                    // Collapsing by a tap raises neither GroupExpanding nor GroupExpanded. The
                    // GroupCollapsing and GroupCollapsed events of Syncfusion's list view are not
                    // declared in this stub.
                    SetExpanded(group, false);
                }
                else
                {
                    var groups = new List<GroupResult> { group };
                    GroupExpanding?.Invoke(this, new GroupExpandCollapseChangingEventArgs(groups));
                    SetExpanded(group, true);
                    GroupExpanded?.Invoke(this, new GroupExpandCollapseChangedEventArgs(groups));
                }
            }
        }

        public void CollapseAll()
        {
            foreach (var group in DataSource.Groups)
            {
                group.IsExpanded = false;
            }
            UpdateVisibility();
        }

        /// <summary>
        /// No GroupExpanding or GroupExpanded event is raised here; only a tap in RaiseItemTapped
        /// raises them.
        /// </summary>
        public void ExpandGroup(GroupResult group)
        {
            SetExpanded(group, true);
        }

        public void CollapseGroup(GroupResult group)
        {
            SetExpanded(group, false);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            RaiseLoadedOnce();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var horizontal = Orientation == Orientation.Horizontal;
            var offset = 0.0;
            foreach (var row in _rows.Where(r => r.View.IsVisible))
            {
                var size = RowSize(row, width);
                var bounds = horizontal
                    ? new Rectangle(x + offset + ItemSpacing.Left, y + ItemSpacing.Top, size, Math.Max(0, height - ItemSpacing.VerticalThickness))
                    : new Rectangle(x + ItemSpacing.Left, y + offset + ItemSpacing.Top, Math.Max(0, width - ItemSpacing.HorizontalThickness), size);
                LayoutChildIntoBoundingRegion(row.View, bounds);
                offset += size + (horizontal ? ItemSpacing.HorizontalThickness : ItemSpacing.VerticalThickness);
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var horizontal = Orientation == Orientation.Horizontal;
            var total = _rows.Where(r => r.View.IsVisible)
                .Sum(r => RowSize(r, widthConstraint) + (horizontal ? ItemSpacing.HorizontalThickness : ItemSpacing.VerticalThickness));
            return horizontal
                ? new SizeRequest(new Size(total, double.IsPositiveInfinity(heightConstraint) ? ItemSize : heightConstraint))
                : new SizeRequest(new Size(double.IsPositiveInfinity(widthConstraint) ? 0 : widthConstraint, total));
        }

        private double RowSize(Row row, double width)
        {
            if (row.Size.HasValue)
            {
                return row.Size.Value;
            }
            if (AutoFitMode == AutoFitMode.Height && Orientation == Orientation.Vertical)
            {
                var available = double.IsPositiveInfinity(width) ? width : Math.Max(0, width - ItemSpacing.HorizontalThickness);
                return row.View.Measure(available, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            }
            return ItemSize;
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newValue is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void OnDataSourceChanged(object sender, EventArgs e)
        {
            Rebuild();
        }

        private void OnSelectedItemChanged()
        {
            if (SelectedItemTemplate != null)
            {
                Rebuild();
            }
        }

        private void Select(object item)
        {
            if (SelectionMode == SelectionMode.None)
            {
                return;
            }
            if (SelectionMode == SelectionMode.Single)
            {
                SelectedItem = item;
                return;
            }
            if (_selected.Remove(item))
            {
                if (Equals(SelectedItem, item))
                {
                    SelectedItem = _selected.LastOrDefault();
                }
            }
            else
            {
                _selected.Add(item);
                SelectedItem = item;
            }
        }

        private void SetExpanded(GroupResult group, bool expanded)
        {
            if (group != null)
            {
                group.IsExpanded = expanded;
                UpdateVisibility();
            }
        }

        // Rows are rebuilt from scratch: a header row per group (when DataSource has group
        // descriptors) followed by its records, each a view from its template bound to its item.
        private void Rebuild()
        {
            if (_dataSource == null)
            {
                return;
            }
            // Every change recreates all row views: an ItemsSource collection change, a template,
            // the data source or its descriptors, or a selection while SelectedItemTemplate is
            // set. State held in a row view is therefore lost. Syncfusion's list view updates only
            // the rows that change.
            Children.Clear();
            _rows.Clear();
            var source = ItemsSource;
            if (source != null)
            {
                if (DataSource.GroupDescriptors.Count == 0)
                {
                    DataSource.Refresh(null);
                    foreach (var item in source.Cast<object>().ToList())
                    {
                        AddRow(item, ItemType.Record, null);
                    }
                }
                else
                {
                    foreach (var group in DataSource.Refresh(source.Cast<object>().ToList()))
                    {
                        AddRow(group, ItemType.GroupHeader, group);
                        foreach (var item in group.ItemList)
                        {
                            AddRow(item, ItemType.Record, group);
                        }
                    }
                }
            }
            UpdateVisibility();
            RaiseLoadedOnce();
        }

        private void AddRow(object data, ItemType type, GroupResult group)
        {
            var row = new Row { Data = data, Type = type, Group = group, View = CreateView(data, type) };
            var args = new QueryItemSizeEventArgs(type, data, ItemSize);
            QueryItemSize?.Invoke(this, args);
            row.Size = args.Handled ? args.ItemSize : (double?)null;
            _rows.Add(row);
            Children.Add(row.View);
        }

        private View CreateView(object data, ItemType type)
        {
            var template = type == ItemType.GroupHeader
                ? GroupHeaderTemplate
                : SelectedItemTemplate != null && IsSelected(data) ? SelectedItemTemplate : ItemTemplate;
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(data, this);
            }
            View view;
            if (template == null)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, type == ItemType.GroupHeader ? nameof(GroupResult.Key) : ".");
                view = label;
            }
            else
            {
                var content = template.CreateContent();
                if (content is ViewCell cell)
                {
                    view = cell.View;
                    cell.View = null;
                }
                else
                {
                    view = content as View;
                }
                if (view == null)
                {
                    throw new InvalidOperationException("A list view template must give a View or a ViewCell.");
                }
            }
            view.BindingContext = data;
            return view;
        }

        private bool IsSelected(object data)
        {
            return Equals(SelectedItem, data) || _selected.Contains(data);
        }

        // A record of a collapsed group, or a row sized 0 through QueryItemSize, is hidden.
        private void UpdateVisibility()
        {
            foreach (var row in _rows)
            {
                var hide = row.Size == 0 || (row.Type == ItemType.Record && row.Group != null && !row.Group.IsExpanded);
                if (hide)
                {
                    row.View.IsVisible = false;
                    row.Hidden = true;
                }
                else if (row.Hidden)
                {
                    row.View.IsVisible = true;
                    row.Hidden = false;
                }
            }
        }

        // With no renderer to load it, the list counts as loaded once it has a parent and an ItemsSource.
        private void RaiseLoadedOnce()
        {
            if (!_loaded && Parent != null && ItemsSource != null)
            {
                _loaded = true;
                Loaded?.Invoke(this, new ListViewLoadedEventArgs());
            }
        }

        private sealed class Row
        {
            public object Data;
            public ItemType Type;
            public GroupResult Group;
            public View View;
            public double? Size;
            public bool Hidden;
        }
    }
}
