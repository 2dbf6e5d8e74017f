/*
 * Shows a switch list for picking several items from ItemsSource and keeps it in step with the
 * SelectedItems list in both directions. Changing ItemsSource, DisplayPropertyName or LineColor,
 * or an item change in an observable source, rebuilds every row through BuildRows. Changing
 * SelectedItems or its contents only resets the switches through UpdateSwitches. A user toggle
 * goes through OnToggled, which edits the list in place. The _updating flag keeps switch changes
 * made by code from being taken as user toggles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// One row per item of ItemsSource: a switch and the item's DisplayPropertyName value, rows
    /// separated by lines of LineColor. Toggling a switch adds the item to SelectedItems or removes
    /// it; a null SelectedItems is replaced by a new list, which goes back to the source.
    /// </summary>
    public class MultiSelect : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(MultiSelect),
                                    propertyChanged: OnItemsSourceChanged);

        /// <summary>
        /// The binding is TwoWay by default, so a list that OnToggled creates while this is null
        /// flows back to the bound property.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(IList), typeof(MultiSelect),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: OnSelectedItemsChanged);

        public static readonly BindableProperty DisplayPropertyNameProperty =
            BindableProperty.Create(nameof(DisplayPropertyName), typeof(string), typeof(MultiSelect),
                                    propertyChanged: (bindable, oldValue, newValue) => ((MultiSelect)bindable).BuildRows());

        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(MultiSelect), Color.LightGray,
                                    propertyChanged: (bindable, oldValue, newValue) => ((MultiSelect)bindable).BuildRows());

        private readonly StackLayout _rows = new StackLayout { Spacing = 0 };
        /// <summary>
        /// Pairs each item with its switch in ItemsSource order. It is a list rather than a
        /// dictionary, so null or duplicate items are allowed.
        /// </summary>
        private readonly List<KeyValuePair<object, Switch>> _switches = new List<KeyValuePair<object, Switch>>();
        /// <summary>
        /// True while code sets switches or edits the selection, so OnToggled ignores the Toggled
        /// events this raises.
        /// </summary>
        private bool _updating;

        public MultiSelect()
        {
            Content = _rows;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        public string DisplayPropertyName
        {
            get { return (string)GetValue(DisplayPropertyNameProperty); }
            set { SetValue(DisplayPropertyNameProperty, value); }
        }

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old source to the new one, so only the
        /// current source can trigger a rebuild. A source that does not raise CollectionChanged is
        /// read once, and items added to it later show only after ItemsSource is set again.
        /// </summary>
        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MultiSelect)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= control.OnItemsCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += control.OnItemsCollectionChanged;
            }

            control.BuildRows();
        }

        /// <summary>
        /// The same hand-over for the selection list. A plain list edited elsewhere is reflected
        /// only when SelectedItems is set again or the rows are rebuilt.
        /// </summary>
        private static void OnSelectedItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (MultiSelect)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= control.OnSelectionCollectionChanged;
            }

            if (newValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += control.OnSelectionCollectionChanged;
            }

            control.UpdateSwitches();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildRows();
        }

        private void OnSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSwitches();
        }

        /// <summary>
        /// Discards and rebuilds every row, then matches the new switches to SelectedItems.
        /// </summary>
        private void BuildRows()
        {
            _rows.Children.Clear();
            _switches.Clear();
            foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
            {
                // A line goes before every row except the first: three items give row, line, row,
                // line, row, five children in all.
                if (_switches.Count > 0)
                {
                    _rows.Children.Add(new BoxView { HeightRequest = 1, Color = LineColor });
                }

                var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
                // The closure captures this row's item, so each switch reports its own item to
                // OnToggled.
                toggle.Toggled += (sender, e) => OnToggled(item, e.Value);
                _switches.Add(new KeyValuePair<object, Switch>(item, toggle));

                var label = new Label
                {
                    Text = GetDisplayText(item),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.Center
                };
                _rows.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 4),
                    Children = { toggle, label }
                });
            }

            UpdateSwitches();
        }

        private void UpdateSwitches()
        {
            _updating = true;
            try
            {
                foreach (var pair in _switches)
                {
                    // Contains uses the item's Equals, which for objects without an override means
                    // the same instance. A null SelectedItems turns every switch off.
                    pair.Value.IsToggled = SelectedItems?.Contains(pair.Key) == true;
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private void OnToggled(object item, bool isToggled)
        {
            // Toggled events caused by UpdateSwitches, or by this method itself, stop here.
            if (_updating)
            {
                return;
            }

            _updating = true;
            try
            {
                // With no list yet, a new one of the source's element type is filled and assigned
                // below.
                var selectedItems = SelectedItems ?? CreateList();
                // The item is not added again if it is already present, so toggling creates no
                // duplicates. Removing an item that is absent changes nothing.
                if (isToggled && !selectedItems.Contains(item))
                {
                    selectedItems.Add(item);
                }
                else if (!isToggled)
                {
                    selectedItems.Remove(item);
                }

                if (SelectedItems == null)
                {
                    // Assigning through the property lets the two-way binding send the list to the
                    // source and lets OnSelectedItemsChanged hook it.
                    SelectedItems = selectedItems;
                }
                else
                {
                    // The same list was edited in place, so the property value is unchanged and
                    // only a PropertyChanged notice for SelectedItems is raised.
                    OnPropertyChanged(nameof(SelectedItems));
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private string GetDisplayText(object item)
        {
            // Without a DisplayPropertyName the item's ToString is shown; a null item gives null
            // text.
            if (item == null || string.IsNullOrEmpty(DisplayPropertyName))
            {
                return item?.ToString();
            }

            // Reads the named public property from the item's runtime type by reflection. A
            // missing property or a null value leaves the label empty.
            return item.GetType().GetProperty(DisplayPropertyName)?.GetValue(item)?.ToString();
        }

        /// <summary>
        /// A List of ItemsSource's element type, so a source property typed e.g.
        /// List&lt;PreAttackCondition&gt; can take it.
        /// </summary>
        private IList CreateList()
        {
            var sourceType = ItemsSource?.GetType();
            // Checks the source type itself and then its interfaces for IEnumerable<T>. For a
            // List<PreAttackCondition> the match is its IEnumerable<PreAttackCondition> interface.
            var enumerableType = sourceType == null
                ? null
                : new[] { sourceType }.Concat(sourceType.GetInterfaces())
                    .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            // A null or non-generic source falls back to List<object>.
            var itemType = enumerableType?.GetGenericArguments()[0] ?? typeof(object);
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        }
    }
}
