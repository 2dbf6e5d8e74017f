/*
 * Builds in code the list row for a low blood-glucose reading: a one-row grid showing the test
 * state name, the value in red with a warning glyph, the local test date, and a delete button. The
 * row's own BindingContext is the reading, so the edit and delete commands are bound through
 * SfListView's BindingContext, with the reading passed as the command parameter. Converter and
 * font resources come from FindResource.
 */
namespace JalviVo.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\BloodGlucoseOverviewPage.xaml")]
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class BloodGlucoseOverviewPage : ContentPage {
        
        internal object LoadLowBloodGlucoseItemTemplate() {
            var grid = new Grid {
                Margin = new Thickness(0.0),
                Padding = new Thickness(0.0, 0.0, 8.0, 0.0)
            };
            // The converter gets the whole reading plus SfListView as its parameter; if the
            // resource key is missing, FindResource returns null and the binding runs with no
            // converter.
            grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".", converter: (IValueConverter)FindResource("indexToColorConverterResource"), converterParameter: SfListView));
            grid.HeightRequest = 55.0;
            grid.RowSpacing = 0.0;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The tap covers the whole grid, so tapping any part of the row that isn't the delete
            // button sends the reading to EditBloodGlucoseCommand.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.EditBloodGlucoseCommand", source: SfListView));
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            grid.GestureRecognizers.Add(tapGestureRecognizer);

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star widths split the space 2:2:3:1; at 320 units wide, less the 8 units of right
            // padding, that is 312 / 8 = 39 per share, giving 78, 78, 117 and 39.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.0, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var dateLabel = new Label {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // The leading space inside the format string ends up as a leading space in the
            // displayed text.
            dateLabel.SetBinding(Label.TextProperty, new Binding("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
            // Arguments are column then row, so the date takes the widest column (index 2), even
            // though it is created first.
            grid.Children.Add(dateLabel, 2, 0);

            var valueLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };
            var valueLabel = new Label { TextColor = Color.Red };
            valueLabel.SetBinding(Label.TextProperty, new Binding("Value"));
            valueLayout.Children.Add(valueLabel);
            // The glyph's TranslationY of 5 moves it down after layout without changing the size
            // of the stack.
            var warningLabel = new Label {
                FontFamily = (string)FindResource("FontAwesome"),
                Text = "\uF071",
                TextColor = Color.Red,
                TranslationY = 5.0
            };
            valueLayout.Children.Add(warningLabel);
            grid.Children.Add(valueLayout, 1, 0);

            var stateLabel = new Label {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
            grid.Children.Add(stateLabel, 0, 0);

            var deleteButton = new Button {
                Padding = new Thickness(0.0),
                BackgroundColor = Color.Transparent
            };
            // Delete follows the same pattern as the tap: the command comes from the list's
            // context and the parameter is the reading.
            deleteButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.DeleteCommand", source: SfListView));
            deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            deleteButton.FontFamily = (string)FindResource("FontAwesome");
            deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
            deleteButton.Text = "\uF2ED";
            deleteButton.TextColor = Color.Red;
            grid.Children.Add(deleteButton, 3, 0);

            return grid;
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's, and returns null when
        /// neither has the key; callers cast the result directly, and a null cast to a reference
        /// type stays null.
        /// </summary>
        private object FindResource(string key) {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value)) {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                return value;
            }
            return null;
        }
    }
}
