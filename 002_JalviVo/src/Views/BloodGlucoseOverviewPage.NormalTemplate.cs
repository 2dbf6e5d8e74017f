/*
 * Builds, in code, the visual for one blood glucose row in a list: a fixed-height grid that shows
 * the test state name, a coloured value with an icon, the local test date and a delete button.
 * LoadDataTemplate creates the tree, and it relies on FindReference to locate the element named
 * "SfListView" and on FindResource to fetch a converter and a font family. Both helpers walk
 * parentValues in order, and FindResource then falls back to application resources. Row bindings
 * resolve against the row's own item, while the two commands are bound through the list view's
 * BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class BloodGlucoseOverviewPage : ContentPage
    {
        private sealed partial class NormalBloodGlucoseItemTemplate
        {
            /// <summary>
            /// Each call builds a new, independent grid and returns it as the row's root view, so
            /// no element is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // If no name scope in parentValues holds "SfListView", this is null, and the
                // converter parameter and both command binding sources are then null too.
                object listView = FindReference("SfListView");

                Grid grid1 = new Grid();
                grid1.Margin = new Thickness(0d);
                grid1.Padding = new Thickness(0d, 0d, 8d, 0d);

                // Path "." passes the whole row item to the converter as its value, with the list
                // view as its parameter, and the result sets the row's background colour.
                Binding binding1 = new Binding
                {
                    Converter = (IValueConverter) FindResource("indexToColorConverterResource"),
                    ConverterParameter = listView,
                    Path = "."
                };
                grid1.SetBinding(VisualElement.BackgroundColorProperty, binding1);
                // Every row requests a height of 55 units, whatever its content.
                grid1.SetValue(VisualElement.HeightRequestProperty, 55d);
                grid1.SetValue(Grid.RowSpacingProperty, 0d);

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The command comes from the list view's BindingContext rather than from the row,
                // because the row's own context is the item, which has no such command.
                Binding binding3 = new Binding
                {
                    Source = listView,
                    Path = "BindingContext.EditBloodGlucoseCommand"
                };
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, binding3);

                // The tapped row's item itself becomes the parameter of the edit command.
                Binding binding4 = new Binding
                {
                    Path = "."
                };
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, binding4);
                grid1.GestureRecognizers.Add(tapGestureRecognizer);

                // Row 0 takes the remaining height and row 1 is sized to its content; every child
                // here uses row 0, either set explicitly or by default.
                RowDefinition rowDefinition1 = new RowDefinition();
                rowDefinition1.SetValue(RowDefinition.HeightProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid1.RowDefinitions.Add(rowDefinition1);
                RowDefinition rowDefinition2 = new RowDefinition();
                rowDefinition2.SetValue(RowDefinition.HeightProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid1.RowDefinitions.Add(rowDefinition2);
                // With widths 2*, 2*, 3* and *, the star space splits into 8 parts, so columns 0
                // to 3 get 25%, 25%, 37.5% and 12.5% of it.
                ColumnDefinition columnDefinition1 = new ColumnDefinition();
                columnDefinition1.SetValue(ColumnDefinition.WidthProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("2*"));
                grid1.ColumnDefinitions.Add(columnDefinition1);
                ColumnDefinition columnDefinition2 = new ColumnDefinition();
                columnDefinition2.SetValue(ColumnDefinition.WidthProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("2*"));
                grid1.ColumnDefinitions.Add(columnDefinition2);
                ColumnDefinition columnDefinition3 = new ColumnDefinition();
                columnDefinition3.SetValue(ColumnDefinition.WidthProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("3*"));
                grid1.ColumnDefinitions.Add(columnDefinition3);
                ColumnDefinition columnDefinition4 = new ColumnDefinition();
                columnDefinition4.SetValue(ColumnDefinition.WidthProperty,
                    new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid1.ColumnDefinitions.Add(columnDefinition4);

                // The date label sits in column 2, the widest column.
                Label label1 = new Label();
                label1.SetValue(Grid.RowProperty, 0);
                label1.SetValue(Grid.ColumnProperty, 2);

                // The format has a space before the day, so the text starts with a space and
                // continues with a two-digit day, the full month name, a four-digit year and
                // 24-hour hours and minutes.
                Binding binding5 = new Binding
                {
                    StringFormat = "{0: dd MMMM yyyy HH:mm}",
                    Path = "TestDate.LocalDateTime"
                };
                label1.SetBinding(Label.TextProperty, binding5);
                label1.SetValue(Label.TextColorProperty, Color.Black);
                label1.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                label1.SetValue(Label.VerticalTextAlignmentProperty,
                    new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                grid1.Children.Add(label1);

                // Column 1 holds a horizontal pair made of an icon and the value, centred in both
                // directions.
                StackLayout stackLayout = new StackLayout();
                stackLayout.SetValue(Grid.RowProperty, 0);
                stackLayout.SetValue(Grid.ColumnProperty, 1);
                stackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

                Label label2 = new Label();
                // FindResource must return a string or null here, or the cast throws
                // InvalidCastException.
                label2.FontFamily = (string) FindResource("FontAwesome");
                label2.SetValue(Label.TextProperty, "\uF14A");
                label2.SetValue(Label.TextColorProperty, Color.Green);
                // Translation moves the icon 5 units down when drawn, without changing its layout
                // slot.
                label2.SetValue(VisualElement.TranslationYProperty, 5d);
                stackLayout.Children.Add(label2);

                Binding binding6 = new Binding
                {
                    Path = "Value"
                };
                Label label3 = new Label();
                label3.SetBinding(Label.TextProperty, binding6);
                label3.SetValue(Label.TextColorProperty, Color.Green);
                stackLayout.Children.Add(label3);
                grid1.Children.Add(stackLayout);

                // The state name label fills column 0.
                Label label4 = new Label();
                label4.SetValue(Grid.RowProperty, 0);
                label4.SetValue(Grid.ColumnProperty, 0);

                Binding binding7 = new Binding
                {
                    Path = "TestState.Name"
                };
                label4.SetBinding(Label.TextProperty, binding7);
                label4.SetValue(Label.TextColorProperty, Color.Black);
                label4.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                label4.SetValue(Label.VerticalTextAlignmentProperty,
                    new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                grid1.Children.Add(label4);

                // No row is set, so the button stays in the default row 0, in the narrow last
                // column.
                Button button = new Button();
                button.SetValue(Grid.ColumnProperty, 3);
                button.SetValue(Button.PaddingProperty, new Thickness(0d));
                button.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);

                Binding binding8 = new Binding
                {
                    Source = listView,
                    Path = "BindingContext.DeleteCommand"
                };
                // Like the edit tap, delete resolves its command on the list view's BindingContext
                // and, through binding9, receives the row item as parameter.
                button.SetBinding(Button.CommandProperty, binding8);

                Binding binding9 = new Binding
                {
                    Path = "."
                };
                button.SetBinding(Button.CommandParameterProperty, binding9);
                button.FontFamily = (string) FindResource("FontAwesome");
                // The named Large size is resolved per platform for the Button type.
                button.SetValue(Button.FontSizeProperty, Device.GetNamedSize(NamedSize.Large, typeof(Button)));
                button.SetValue(Button.TextProperty, "\uF2ED");
                button.SetValue(Button.TextColorProperty, Color.Red);
                grid1.Children.Add(button);
                return grid1;
            }

            /// <summary>
            /// Returns the first non-null match for name among the name scopes of the bindable
            /// objects in parentValues, skipping entries that are not bindable or have no scope, or
            /// null if none matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope scope = NameScope.GetNameScope(bindable);
                        if (scope != null)
                        {
                            object found = scope.FindByName(name);
                            if (found != null)
                                return found;
                        }
                    }
                }
                return null;
            }

            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Only each element's own Resources dictionary is checked, and the first
                    // element that holds the key wins.
                    if (parent is VisualElement element && element.Resources != null &&
                        element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Application-level resources are used only when no element in parentValues
                // supplies the key.
                if (Application.Current != null && Application.Current.Resources != null &&
                    Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                // A missing key yields null rather than an exception, which leaves the converter
                // unset and the font family null.
                return null;
            }
        }
    }
}
