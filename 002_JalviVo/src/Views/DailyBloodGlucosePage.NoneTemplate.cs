/*
 * Builds in code the row template for the blood glucose list, with one tapped row and a delete
 * button per glucose item. Each row is bound to its item, while its two commands are bound through
 * the list view's BindingContext. Tapping the row and pressing the button both pass the item to
 * the page's view model. The converters and font come from FindResource, which checks the page's
 * resources before the application's.
 */
using JalviVo.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        /// <summary>
        /// The factory delegate runs once for each row the list creates, so each row gets its own
        /// grid, labels and gesture recognizer.
        /// </summary>
        private DataTemplate CreateBloodGlucoseItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The row's own BindingContext is the glucose item, so the list view is found by
                // name to reach the page's view model for the command bindings below.
                var listView = FindByName("SfListView");

                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0),
                    HeightRequest = 55,
                    RowSpacing = 0
                };
                // The converter receives the whole item, with the list view as its parameter, and
                // the result becomes the row background.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".", converter: (IValueConverter)FindResource("indexToColorConverterResource"), converterParameter: listView));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Binding through the list view's BindingContext reaches the view model's edit
                // command, which is not on the item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.EditBloodGlucoseCommand", source: listView));
                // The "." path passes the tapped row's item itself as the command parameter.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                // Every child below sits in row 0. The Auto row holds no children, so the row's 55
                // height goes to the star row.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star weights are 2:2:2:1. For example, 342 units of width left after the 8
                // right padding give about 97.7 each to the three label columns and 48.9 to the
                // button column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var timeLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty,
                    new Binding("TestDate", converter: (IValueConverter)FindResource("dateTimeToTimeStringConverterResource")));
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 2);
                grid.Children.Add(timeLabel);

                var valueLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                valueLabel.SetBinding(Label.TextProperty,
                    new Binding("Value", converter: (IValueConverter)FindResource("bloodTestValueToStringConverterResource")));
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
                // Left to right, the columns show state, value and time.
                grid.Children.Add(stateLabel);

                // The text is a glyph from the FontAwesome font resource, so the resource must
                // resolve for the glyph to render.
                var deleteButton = new Button
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    FontFamily = (string)FindResource("FontAwesome"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                    Text = "\uF2ED",
                    TextColor = Color.Red
                };
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteBloodGlucoseCommand", source: listView));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                // No row is set, so the button takes the default row 0 beside the labels.
                Grid.SetColumn(deleteButton, 3);
                grid.Children.Add(deleteButton);

                return grid;
            });
        }

        /// <summary>
        /// Looks up a key in the page's Resources first, then in the application's resources, and
        /// returns null when neither has it.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
