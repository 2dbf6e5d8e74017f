/*
 * Builds, in code, the row view for one blood glucose entry in a list, and looks up resources by
 * key. LoadBloodGlucoseItemTemplate creates a grid whose labels bind to the item's test state,
 * HbA1c and test date. The grid's tap gesture and its delete button call commands on SfListView's
 * binding context, passing the item. FindStaticResource supplies the converter and the font
 * family, checking the page's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class BloodGlucoseOverviewPage : ContentPage
    {
        public BloodGlucoseOverviewPage()
        {
            InitializeComponent();
        }

        private object LoadBloodGlucoseItemTemplate()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0, 0, 8, 0)
            };
            // Path "." hands the whole item to the converter, with SfListView as its parameter. If
            // the key is not found, the converter is null and the item is bound without
            // conversion.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".",
                converter: (IValueConverter)FindStaticResource("indexToColorConverterResource"),
                converterParameter: SfListView));
            // A fixed height of 55 keeps every row the same size.
            grid.HeightRequest = 55;
            grid.RowSpacing = 0;

            var tapGesture = new TapGestureRecognizer();
            // The row's own binding context is the item, so the command is reached through
            // SfListView's BindingContext instead.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: SfListView));
            // "." passes the tapped item itself as the parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGesture);

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths 2:2:3:1 split the width into eighths. For example, 320 units minus 8 of
            // right padding leaves 312, which gives columns of 78, 78, 117 and 39.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dateLabel = new Label();
            Grid.SetRow(dateLabel, 0);
            Grid.SetColumn(dateLabel, 2);
            // Shows local time with the day, the full month name, the year and a 24-hour clock.
            // The space after the colon is part of the format, so the text starts with a space.
            dateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
            dateLabel.TextColor = Color.Black;
            dateLabel.VerticalOptions = LayoutOptions.Center;
            dateLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(dateLabel);

            var hbA1cLabel = new Label();
            Grid.SetRow(hbA1cLabel, 0);
            Grid.SetColumn(hbA1cLabel, 1);
            hbA1cLabel.HorizontalOptions = LayoutOptions.Center;
            hbA1cLabel.SetBinding(Label.TextProperty, new Binding("HbA1c"));
            hbA1cLabel.TextColor = Color.Black;
            hbA1cLabel.VerticalOptions = LayoutOptions.Center;
            grid.Children.Add(hbA1cLabel);

            var testStateLabel = new Label();
            Grid.SetRow(testStateLabel, 0);
            Grid.SetColumn(testStateLabel, 0);
            testStateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
            testStateLabel.TextColor = Color.Black;
            testStateLabel.VerticalOptions = LayoutOptions.Center;
            testStateLabel.VerticalTextAlignment = TextAlignment.Center;
            grid.Children.Add(testStateLabel);

            var deleteButton = new Button();
            // No row is set, so the button stays in row 0, in the narrowest column.
            Grid.SetColumn(deleteButton, 3);
            deleteButton.Padding = new Thickness(0);
            deleteButton.BackgroundColor = Color.Transparent;
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: SfListView));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // If the key is missing, the cast yields null and the button keeps its default font.
            deleteButton.FontFamily = (string)FindStaticResource("FontAwesome");
            deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            deleteButton.Text = "\uF2ED";
            deleteButton.TextColor = Color.Red;
            grid.Children.Add(deleteButton);

            return grid;
        }

        /// <summary>
        /// Page keys shadow application keys with the same name. The method returns null when
        /// neither holds the key or when there is no current application.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            var appResources = Application.Current?.Resources;
            return appResources != null && appResources.TryGetValue(key, out value) ? value : null;
        }
    }
}
