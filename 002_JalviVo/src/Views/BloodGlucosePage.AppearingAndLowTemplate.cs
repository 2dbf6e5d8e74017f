/*
 * Builds the list rows that BloodGlucosePage shows for low blood glucose readings, and handles two
 * page lifecycle events. Each row is a grid with four columns: the reading's state name, its value
 * in red with a warning glyph, its local test date, and a delete button. Tapping the row and
 * pressing the delete button both run commands found on the list view's binding context, and each
 * passes the row's item as the parameter. The row background comes from a converter resource that
 * also receives the list view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	public partial class BloodGlucosePage : ContentPage
    {
        /// <summary>
        /// Adds no behaviour of its own and only forwards to the base class.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Sets the back-button title that NavigationPage uses for this page on any page pushed on
        /// top of it.
        /// </summary>
        protected override void OnAppearing()
        {
            NavigationPage.SetBackButtonTitle(this, "");
        }

        private DataTemplate CreateLowBloodGlucoseItemTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every row gets its
            // own views, gesture and bindings.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0),
                    HeightRequest = 55,
                    RowSpacing = 0
                };
                // Binding path "." hands the whole item to the converter, which also gets
                // SfListView as its parameter so the colour can depend on the list as well as the
                // item.
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".",
                    converter: (IValueConverter)FindResource("indexToColorConverterResource"),
                    converterParameter: SfListView));

                var tapGesture = new TapGestureRecognizer();
                // A cell's binding context is its item, so the command is found through the list
                // view's BindingContext instead.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: SfListView));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                // All children sit in row 0, either set directly or by the Grid default for the
                // delete button; the Auto row holds nothing, so it takes no height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths split in the ratio 2:2:3:1. For example, a 328-unit width minus the
                // 8-unit right padding leaves 320, giving columns of 80, 80, 120 and 40.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var dateLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // LocalDateTime shows the test time in the device's time zone rather than in the
                // stored offset.
                dateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                grid.Children.Add(dateLabel);

                var valueLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(valueLayout, 0);
                Grid.SetColumn(valueLayout, 1);

                var valueLabel = new Label { TextColor = Color.Red };
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
                valueLayout.Children.Add(valueLabel);

                var warningLabel = new Label
                {
                    FontFamily = (string)FindResource("FontAwesome"),
                    Text = "\uF071",
                    TextColor = Color.Red,
                    TranslationY = 5
                };
                valueLayout.Children.Add(warningLabel);
                grid.Children.Add(valueLayout);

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
                    FontFamily = (string)FindResource("FontAwesome"),
                    Text = "\uF2ED",
                    TextColor = Color.Red
                };
                // The named size is looked up for this button after its other properties are set.
                deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, deleteButton);
                deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: SfListView));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                Grid.SetColumn(deleteButton, 3);
                grid.Children.Add(deleteButton);

                return grid;
            });
        }
    }
}
