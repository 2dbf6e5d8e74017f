/*
 * Builds the visual row for one blood glucose reading in a list: a grid with the reading's state
 * name, its value with a conditionally shown glyph, its time, and a delete button. Every binding
 * is relative to the row's item, except the two commands. Those are read from the BindingContext
 * of the element named "SfListView", so tapping the row runs its edit command and the button runs
 * its delete command, each with the item as parameter. Converters, the font and that list element
 * are located by walking parentValues, and resources fall back to the application dictionary.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        private sealed partial class NormalBloodGlucoseItemTemplate
        {
            /// <summary>
            /// Creates a new grid on each call, so every row gets its own controls and bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid();
                grid.Margin = new Thickness(0);
                grid.Padding = new Thickness(0, 0, 8, 0);
                // The "." path hands the whole item to the colour converter, with the list element
                // as parameter, so the colour can depend on where the item sits in that list.
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding(".",
                    converter: (IValueConverter)FindResource("indexToColorConverterResource"),
                    converterParameter: FindReference("SfListView")));
                grid.HeightRequest = 55;
                grid.RowSpacing = 0;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Binding with the list as source reaches the page-level command on the list's
                // view model instead of a property of the item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.EditBloodGlucoseCommand", source: FindReference("SfListView")));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                // The reading's controls are all placed in row 0, the star row.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star weights 2:2:2:1 give the first three columns 2/7 each of the width left
                // after padding and spacing, and the delete column 1/7.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Columns are filled out of order: time in column 2, value in column 1 and state
                // in column 0.
                Label timeLabel = new Label();
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty, new Binding("TestDate",
                    converter: (IValueConverter)FindResource("dateTimeToTimeStringConverterResource")));
                timeLabel.TextColor = Color.Black;
                timeLabel.VerticalOptions = LayoutOptions.Center;
                timeLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(timeLabel);

                StackLayout stackLayout = new StackLayout();
                Grid.SetRow(stackLayout, 0);
                Grid.SetColumn(stackLayout, 1);
                stackLayout.HorizontalOptions = LayoutOptions.Start;
                stackLayout.Orientation = StackOrientation.Horizontal;
                stackLayout.VerticalOptions = LayoutOptions.Center;

                // The value is shown as text through the converter rather than as the raw number.
                Label valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value",
                    converter: (IValueConverter)FindResource("bloodTestValueToStringConverterResource")));
                valueLabel.TextColor = Color.Green;
                stackLayout.Children.Add(valueLabel);

                Label checkLabel = new Label();
                // If the "FontAwesome" resource is not found, the cast yields null and the label
                // keeps the default font.
                checkLabel.FontFamily = (string)FindResource("FontAwesome");
                // Visibility depends only on Value through the converter, so the glyph appears or
                // hides as the value changes.
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value",
                    converter: (IValueConverter)FindResource("bloodGlucoseValueToIsVisibleConverterResource")));
                checkLabel.Text = "\uF14A";
                checkLabel.TextColor = Color.Green;
                // TranslationY moves the glyph down 5 units when drawn without changing the space
                // the stack layout gives it.
                checkLabel.TranslationY = 5;
                stackLayout.Children.Add(checkLabel);
                grid.Children.Add(stackLayout);

                Label stateLabel = new Label();
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                stateLabel.TextColor = Color.Black;
                stateLabel.VerticalOptions = LayoutOptions.Center;
                stateLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(stateLabel);

                // With no row set, the button sits in row 0 of the last column.
                Button deleteButton = new Button();
                Grid.SetColumn(deleteButton, 3);
                deleteButton.Padding = new Thickness(0);
                deleteButton.BackgroundColor = Color.Transparent;
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteBloodGlucoseCommand", source: FindReference("SfListView")));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteButton.FontFamily = (string)FindResource("FontAwesome");
                deleteButton.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button));
                deleteButton.Text = "\uF2ED";
                deleteButton.TextColor = Color.Red;
                grid.Children.Add(deleteButton);
                return grid;
            }

            /// <summary>
            /// Searches parentValues in order and returns the first match found in a visual
            /// element's own Resources. It then tries Application.Current.Resources, and returns
            /// null if neither holds the key.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                {
                    return applicationValue;
                }
                return null;
            }

            /// <summary>
            /// Returns the first non-null match from the name scopes of the bindable parents, in
            /// order. Parents that are not bindable or have no scope are skipped, and it returns
            /// null when nothing matches.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        INameScope nameScope = NameScope.GetNameScope(bindable);
                        object found = nameScope?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
