/*
 * Builds the row template for the blood glucose list in code. Each row is a four-column grid with
 * the test state, the value and the local test date, plus a delete button. The row's background
 * comes from a converter resource. Tapping the row, or pressing the button, runs a command taken
 * from SfListView's BindingContext, with the row's item as the parameter. Resources are resolved
 * through FindResource, so the converter and the FontAwesome font must exist on the page or the
 * application before any row is created.
 */
using JalviVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class BloodGlucosePage : ContentPage
    {
        private DataTemplate CreateBloodGlucoseItemTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own grid,
            // recognizer, labels and button.
            return new DataTemplate(() =>
            {
                // Star columns share the width left after the 8-unit right padding in a 2:2:3:1
                // ratio; at 400 wide that leaves 392, giving 98, 98, 147 and 49. Every child sits
                // in row 0, so the Auto row stays empty.
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0),
                    HeightRequest = 55,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                    }
                };
                // The path "." hands the whole item to the converter, with SfListView as the
                // parameter. The cast fails if the resource is not an IValueConverter.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".",
                        converter: (IValueConverter) FindResource("indexToColorConverterResource"),
                        converterParameter: SfListView));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The row's BindingContext is the item, so the binding reaches the view model
                // through SfListView's BindingContext instead.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.EditBloodGlucoseCommand", source: SfListView));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var dateLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                dateLabel.SetBinding(Label.TextProperty,
                    new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                grid.Children.Add(dateLabel);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 1);
                grid.Children.Add(valueLabel);

                var stateLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);
                grid.Children.Add(stateLabel);

                var deleteButton = new Button
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    FontFamily = (string) FindResource("FontAwesome"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                    Text = "\uF2ED",
                    TextColor = Color.Red
                };
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteCommand", source: SfListView));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                // No row is set, so the button uses row 0 beside the labels.
                Grid.SetColumn(deleteButton, 3);
                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application's. The indexer
        /// throws when the key is in neither.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
