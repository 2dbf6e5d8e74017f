/*
 * Builds, in code, the row view for one high blood glucose entry: a grid showing the test state
 * name, the value with a conditional warning icon, the time of day, and a delete button. Tapping
 * the row runs the list view's edit command, and the delete button runs its delete command; both
 * pass the row's item as parameter. FindResource and FindByName walk parentValues in order to
 * resolve resources and named elements, falling back to application resources for resources only.
 * LoadDataTemplate depends on both lookups succeeding, so parentValues must be populated before it
 * is called.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        private sealed partial class HighBloodGlucoseItemTemplate
        {
            /// <summary>
            /// Returns a fresh Grid on every call; bindings with no explicit source resolve against
            /// the row's item, which must expose TestDate, Value and TestState.Name.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(0, 0, 8, 0),
                    HeightRequest = 55d,
                    RowSpacing = 0d
                };
                // Gives the row its own name scope, separate from the page's, so it does not share
                // named elements with the page.
                NameScope.SetNameScope(grid, new NameScope());

                // Resolved once per built row; if no parent scope knows this name, FindByName
                // throws and no row is built.
                var listView = FindByName("SfListView");

                // The converter receives the whole item as value and the list view as parameter,
                // so the colour can depend on the item's place in that list.
                grid.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".",
                        converter: (IValueConverter)FindResource("indexToColorConverterResource"),
                        converterParameter: listView));

                var tapGestureRecognizer = new TapGestureRecognizer();
                // Bound through the list view because the row's own BindingContext is the item,
                // which has no such command; the "." parameter hands the item itself to the
                // command.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.EditBloodGlucoseCommand", source: listView));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Columns split the width 2:2:2:1, so 350 units of available width give 100, 100,
                // 100 and 50.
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
                // Grid places children by row and column, not by the order they are added, so on
                // screen the order is state, value, time, delete.
                Grid.SetRow(timeLabel, 0);
                Grid.SetColumn(timeLabel, 2);
                timeLabel.SetBinding(Label.TextProperty,
                    new Binding("TestDate",
                        converter: (IValueConverter)FindResource("dateTimeToTimeStringConverterResource")));
                grid.Children.Add(timeLabel);

                var valueLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(valueLayout, 0);
                Grid.SetColumn(valueLayout, 1);

                var valueLabel = new Label { TextColor = Color.Orange };
                valueLabel.SetBinding(Label.TextProperty,
                    new Binding("Value",
                        converter: (IValueConverter)FindResource("bloodTestValueToStringConverterResource")));
                valueLayout.Children.Add(valueLabel);

                // TranslationY moves the icon 5 units down after layout without changing the space
                // it takes in the stack.
                var warningLabel = new Label
                {
                    FontFamily = (string)FindResource("FontAwesome"),
                    Text = "\uF06A",
                    TextColor = Color.Orange,
                    TranslationY = 5d
                };
                // Visibility is decided by the converter from Value alone, so the icon shows only
                // for values that converter flags.
                warningLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Value",
                        converter: (IValueConverter)FindResource("bloodGlucoseValueToIsVisibleConverterResource")));
                valueLayout.Children.Add(warningLabel);

                grid.Children.Add(valueLayout);

                var stateLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(stateLabel, 0);
                Grid.SetColumn(stateLabel, 0);
                stateLabel.SetBinding(Label.TextProperty, new Binding("TestState.Name"));
                grid.Children.Add(stateLabel);

                var deleteButton = new Button
                {
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    FontFamily = (string)FindResource("FontAwesome"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                    Text = "\uF2ED",
                    TextColor = Color.Red
                };
                // No row is set, so the button stays in the default row 0 beside the other
                // content.
                Grid.SetColumn(deleteButton, 3);
                deleteButton.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.DeleteBloodGlucoseCommand", source: listView));
                deleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                grid.Children.Add(deleteButton);

                return grid;
            }

            /// <summary>
            /// Resources on the first matching parent in parentValues win over later parents and
            /// over the application. Callers cast the result, so a resource of the wrong type
            /// throws at the cast.
            /// </summary>
            private object FindResource(string key)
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

                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Only parents that are BindableObjects carrying a name scope are searched, and the
            /// first non-null match is returned.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope)
                    {
                        var element = scope.FindByName(name);
                        if (element != null)
                        {
                            return element;
                        }
                    }
                }

                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
