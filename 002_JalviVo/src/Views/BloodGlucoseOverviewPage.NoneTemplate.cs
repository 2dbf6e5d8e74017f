/*
 * Builds the row template for the blood glucose SfListView as a code-built alternative to markup.
 * Each row is a four-column grid showing the test state, the value, the local test date and a
 * delete button. The row's binding context is the list item, so the delete and edit commands are
 * reached through the list view's own BindingContext. Both commands receive the item as their
 * parameter.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace JalviVo.Views
{
    public partial class BloodGlucoseOverviewPage : ContentPage
    {
        /// <summary>
        /// Reads this.SfListView when each row is created, so the list view must exist before the
        /// template is first used.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            return
            new DataTemplate(() =>
            {
                Label dateLabel = new Label()
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                // The format string keeps the space after the colon, so the text starts with a
                // space, followed by the day, the full month name, the year and 24-hour time.
                dateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);

                Label valueLabel = new Label()
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                };
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
                Grid.SetRow(valueLabel, 0);
                Grid.SetColumn(valueLabel, 1);

                Label stateLabel = new Label()
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                };
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);

                Button deleteButton = new Button()
                {
                    Padding = new Thickness(0),
                    Text = "\uF2ED",
                    FontFamily = (string)Application.Current.Resources["FontAwesome"],
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                    TextColor = Color.Red,
                    BackgroundColor = Color.Transparent,
                };
                // The item does not carry the command, so the binding's source is the list view
                // and the path goes through its BindingContext to reach the page's view model.
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: (SfListView)this.SfListView));
                // The "." path passes the row's own item, so the command knows which reading to
                // delete.
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetColumn(deleteButton, 3);

                // The star widths 2:2:3:1 split the width left after the 8-unit right padding. For
                // example, 400 wide leaves 392, giving columns of 98, 98, 147 and 49. The Auto row
                // holds no child, so it takes no height.
                Grid grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0),
                    Children =
                    {
                        dateLabel,
                        valueLabel,
                        stateLabel,
                        deleteButton,
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(){Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition(){Width = new GridLength(2, GridUnitType.Star)},
                        new ColumnDefinition(){Width = new GridLength(3, GridUnitType.Star)},
                        new ColumnDefinition(){Width = GridLength.Star},
                    },
                    RowDefinitions =
                    {
                        new RowDefinition(){Height = GridLength.Star},
                        new RowDefinition(){Height = GridLength.Auto},
                    },
                    RowSpacing = 0,
                    HeightRequest = 55,
                };
                // The converter gets the item and the list view, so each row's colour can depend
                // on the item's place in the list.
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: (IValueConverter)(Application.Current.Resources["indexToColorConverterResource"]), converterParameter: (SfListView)this.SfListView));
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // A tap anywhere on the grid, outside the button, runs the edit command with the
                // tapped item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: (SfListView)this.SfListView));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);
                return grid;
            });
        }
    }
}
