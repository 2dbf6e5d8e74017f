/*
 * Builds, in code, the row view for one low blood glucose entry: a grid showing the state name,
 * the value with a conditional glyph, the time and a delete button. LoadDataTemplate creates each
 * view and binds it to the row's data item. Converters and the font family come from FindResource.
 * The list element that supplies the commands and the color parameter comes from FindReference.
 * Both helpers search parentValues in order and return null when nothing matches.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : Xamarin.Forms.ContentPage
    {
        private sealed partial class LowBloodGlucoseItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0)
                };

                // The binding path "." binds the item itself rather than one of its properties.
                // The converter also receives the element named "SfListView" as its parameter, so
                // it can work out the color from both the item and the list.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".",
                        converter: (IValueConverter)FindResource("indexToColorConverterResource"),
                        converterParameter: FindReference("SfListView")));
                grid.HeightRequest = 55;
                grid.RowSpacing = 0;

                var tapGesture = new TapGestureRecognizer();
                // The binding source is the list element, not the row, so the command is read from
                // the list's BindingContext. The row's own context is only the item. The parameter
                // binding below passes that item, so tapping anywhere on the row hands it to
                // EditBloodGlucoseCommand.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.EditBloodGlucoseCommand", source: FindReference("SfListView")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                // The first row takes the remaining height of the 55-unit request. The second row
                // is Auto, and no child is placed in it here, so it stays empty.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star weights are 2:2:2:1. The first three columns each get two sevenths of
                // the star width and the delete column gets one seventh.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Children are added in a different order from their columns. Their position comes
                // only from Grid.SetColumn: state in column 0, value in 1, time in 2, delete in 3.
                var timeLabel = new Label();
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty,
                    new Binding("TestDate",
                        converter: (IValueConverter)FindResource("dateTimeToTimeStringConverterResource")));
                timeLabel.TextColor = Color.Black;
                timeLabel.VerticalOptions = LayoutOptions.Center;
                timeLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(timeLabel);

                var valueLayout = new StackLayout();
                Grid.SetRow(valueLayout, 0);
                Grid.SetColumn(valueLayout, 1);
                valueLayout.HorizontalOptions = LayoutOptions.Start;
                valueLayout.Orientation = StackOrientation.Horizontal;
                valueLayout.VerticalOptions = LayoutOptions.Center;

                var valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty,
                    new Binding("Value",
                        converter: (IValueConverter)FindResource("bloodTestValueToStringConverterResource")));
                valueLabel.TextColor = Color.Red;
                valueLayout.Children.Add(valueLabel);

                var warningLabel = new Label();
                warningLabel.FontFamily = (string)FindResource("FontAwesome");
                // Only the visibility of warningLabel depends on Value, through the converter. Its
                // glyph text and color are fixed.
                warningLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Value",
                        converter: (IValueConverter)FindResource("bloodGlucoseValueToIsVisibleConverterResource")));
                warningLabel.Text = "\uF071";
                warningLabel.TextColor = Color.Red;
                // TranslationY moves the rendered glyph down 5 units after layout, without
                // changing the space the stack layout gives it.
                warningLabel.TranslationY = 5;
                valueLayout.Children.Add(warningLabel);

                grid.Children.Add(valueLayout);

                var stateLabel = new Label();
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                stateLabel.TextColor = Color.Black;
                stateLabel.VerticalOptions = LayoutOptions.Center;
                stateLabel.VerticalTextAlignment = TextAlignment.Center;
                grid.Children.Add(stateLabel);

                var deleteButton = new Button();
                // No row is set, so the button sits in row 0 alongside the other views.
                Grid.SetColumn(deleteButton, 3);
                deleteButton.Padding = new Thickness(0);
                deleteButton.BackgroundColor = Color.Transparent;
                // Like the tap gesture, this binds to the list's BindingContext and passes the row
                // item as the parameter to DeleteBloodGlucoseCommand.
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
            /// The first element of parentValues whose Resources contain the key wins. The
            /// application resources are checked only after all parents miss, and null is returned
            /// if neither has the key.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                if (Application.Current != null
                    && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }

            /// <summary>
            /// Each bindable parent's name scope is checked in order, and elements without a name
            /// scope are skipped by the null-conditional call. The first non-null match is
            /// returned.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
