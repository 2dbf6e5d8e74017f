// Stands in for Syncfusion's combo box (Syncfusion.SfComboBox.XForms): a view keeping its items and two-way bound SelectedItem; no drop-down.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null, BindingMode.TwoWay);

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Nothing here reads these settings; the library uses them to show and filter its
        /// drop-down suggestions.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public bool AllowFiltering { get; set; } = true;

        public bool IsEditableMode { get; set; }

        public bool ShowClearButton { get; set; }

        public bool ShowSuggestionsOnFocus { get; set; }

        public SuggestionMode SuggestionMode { get; set; }

        public double DropDownItemHeight { get; set; } = 50;

        public Thickness ItemPadding { get; set; }

        public string Watermark { get; set; }
    }
}
