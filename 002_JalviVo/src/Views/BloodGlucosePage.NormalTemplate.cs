/*
 * Builds, in code, the view for one row of a list: a grid showing the test state name, a value
 * with an icon, the test date and a delete button, all bound to the row's item. Tapping the row or
 * pressing the button runs commands taken from the BindingContext of the element named
 * "SfListView", with the item as the parameter. Resources and named elements are searched through
 * parentValues in order, and the first match wins.
 */
using System.Linq;
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class BloodGlucosePage
    {
        private sealed partial class BloodGlucoseItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Null when no name scope along parentValues contains "SfListView"; the row's
                // background and tap bindings then use that null as their parameter and source.
                var listView = FindReference("SfListView");

                var root = new Grid();
                // Each generated row gets its own fresh name scope rather than sharing one with
                // its parents.
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, new Xamarin.Forms.Internals.NameScope());
                root.Margin = new Thickness(0D);
                root.Padding = new Thickness(0D, 0D, 8D, 0D);
                // The converter receives the whole item, with the list view as its parameter, so
                // it can work out the colour from the item's place in that list.
                root.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: (IValueConverter)FindResource("indexToColorConverterResource"), converterParameter: listView));
                root.HeightRequest = 55D;
                root.RowSpacing = 0D;

                var tapGesture = new TapGestureRecognizer();
                // The path starts at the list view, so the command comes from the list's
                // BindingContext rather than from the row item; "." then passes the row item
                // itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: listView));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGesture);

                // Two rows, star then auto, and four columns weighted 2:2:3:1; in an 88-unit-wide
                // row the 8-unit right padding leaves 80, which gives columns of 20, 20, 30 and
                // 10.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var dateLabel = new Label();
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                // LocalDateTime shows the time in the device's zone; the space inside the format
                // string puts a leading space before the day.
                dateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
                dateLabel.TextColor = Color.Black;
                dateLabel.VerticalOptions = LayoutOptions.Center;
                dateLabel.VerticalTextAlignment = TextAlignment.Center;
                root.Children.Add(dateLabel);

                var valueLayout = new StackLayout();
                Grid.SetRow(valueLayout, 0);
                Grid.SetColumn(valueLayout, 1);
                valueLayout.HorizontalOptions = LayoutOptions.Center;
                valueLayout.Orientation = StackOrientation.Horizontal;
                valueLayout.VerticalOptions = LayoutOptions.Center;

                var checkLabel = new Label();
                checkLabel.FontFamily = (string)FindResource("FontAwesome");
                checkLabel.Text = "\uf14a";
                checkLabel.TextColor = Color.Green;
                // Moves the icon down 5 units relative to the value text beside it.
                checkLabel.TranslationY = 5D;
                valueLayout.Children.Add(checkLabel);

                var valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
                valueLabel.TextColor = Color.Green;
                valueLayout.Children.Add(valueLabel);
                root.Children.Add(valueLayout);

                var stateLabel = new Label();
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                stateLabel.TextColor = Color.Black;
                stateLabel.VerticalOptions = LayoutOptions.Center;
                stateLabel.VerticalTextAlignment = TextAlignment.Center;
                root.Children.Add(stateLabel);

                var deleteButton = new Button();
                // No row is set, so the button sits in row 0, the last column.
                Grid.SetColumn(deleteButton, 3);
                deleteButton.Padding = new Thickness(0D);
                deleteButton.BackgroundColor = Color.Transparent;
                // Repeats the same "SfListView" lookup used at the top of the method.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: FindReference("SfListView")));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.FontFamily = (string)FindResource("FontAwesome");
                deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                deleteButton.Text = "\uf2ed";
                deleteButton.TextColor = Color.Red;
                root.Children.Add(deleteButton);

                return root;
            }

            /// <summary>
            /// Checks only VisualElement parents, and only those whose Resources dictionary is not
            /// null; if none holds the key, the application-level dictionary is used.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues.OfType<VisualElement>())
                {
                    if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
                        return value;
                }
                return Application.Current.Resources[key];
            }

            private object FindReference(string name)
            {
                foreach (var parent in parentValues.OfType<BindableObject>())
                {
                    // Parents without a name scope yield null through ?. and are skipped.
                    var value = Xamarin.Forms.Internals.NameScope.GetNameScope(parent)?.FindByName(name);
                    if (value != null)
                        return value;
                }
                return null;
            }
        }
    }
}
