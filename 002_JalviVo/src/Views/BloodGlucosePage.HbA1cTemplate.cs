/*
 * Builds in code the row template for a list of HbA1c results. Each row is a four-column grid
 * showing the test state, the HbA1c value, the local test date and a delete icon, and its
 * background colour comes from a converter. Tapping the row runs the page's edit command, and the
 * icon runs its delete command. Both commands are read through SfListView's BindingContext and
 * receive the row's item. Resource lookups try the page's dictionary before the application's.
 */
using Xamarin.Forms;

namespace JalviVo.Views {
    public partial class BloodGlucosePage : ContentPage {
        private Grid LoadBloodGlucoseItemTemplate() {
            var grid = new Grid() { Margin = new Thickness(0), Padding = new Thickness(0, 0, 8, 0) };
            // Path "." hands the converter the whole row item, and SfListView goes in as the
            // parameter, so the colour can depend on the item's place in that list.
            grid.SetBinding(BackgroundColorProperty, new Binding { Converter = (IValueConverter) FindStaticResource("indexToColorConverterResource"), ConverterParameter = SfListView, Path = "." });
            grid.HeightRequest = 55;
            grid.RowSpacing = 0;
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The source is SfListView rather than the row, so the command comes from the list's
            // binding context, while the next line passes the row's own item as the parameter.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: SfListView));
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGestureRecognizer);
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            // The star widths 2, 2, 3 and 1 total 8, so the date column gets 3/8 of the width left
            // after the 8-unit right padding, and the delete column gets 1/8.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("2*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("2*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("3*") });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength) new GridLengthTypeConverter().ConvertFromInvariantString("*") });

            var testDateLabel = new Label {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter().ConvertFromInvariantString("Center")
            };
            testDateLabel.SetValue(Grid.RowProperty, 0);
            testDateLabel.SetValue(Grid.ColumnProperty, 2);
            // The custom format includes the space after the colon, so the text starts with a
            // space before the day, full month name, four-digit year and 24-hour time.
            testDateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
            grid.Children.Add(testDateLabel);

            var hbA1cLabel = new Label {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            hbA1cLabel.SetValue(Grid.RowProperty, 0);
            hbA1cLabel.SetValue(Grid.ColumnProperty, 1);
            hbA1cLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            hbA1cLabel.SetBinding(Label.TextProperty, new Binding("HbA1c"));
            grid.Children.Add(hbA1cLabel);

            var testStateLabel = new Label {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = (TextAlignment) new TextAlignmentConverter().ConvertFromInvariantString("Center")
            };
            testStateLabel.SetValue(Grid.RowProperty, 0);
            testStateLabel.SetValue(Grid.ColumnProperty, 0);
            testStateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
            grid.Children.Add(testStateLabel);

            var deleteButton = new Button {
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                FontFamily = (string) FindStaticResource("FontAwesome"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                Text = "\uf2ed",
                TextColor = Color.Red
            };
            // Only the column is set, so the button stays in row 0 by default, like the labels.
            deleteButton.SetValue(Grid.ColumnProperty, 3);
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: SfListView));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(deleteButton);
            return grid;
        }

        /// <summary>
        /// Page resources win, and the application dictionary is indexed directly, so a key found
        /// in neither fails at that indexer instead of returning null.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
