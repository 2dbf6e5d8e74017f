/*
 * Builds one list row in code for a high blood glucose reading. The row is a single grid with four
 * columns: state name, value with an orange glyph, local test date, and a red delete button. Its
 * background comes from a converter, and tapping it runs an edit command. Both commands are taken
 * from the BindingContext of the element named SfListView, which is found through parentValues.
 * Fonts and the converter are resolved from element resources first and application resources
 * second.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class BloodGlucoseOverviewPage : ContentPage
    {
        private sealed partial class HighBloodGlucoseItemTemplate
        {
            internal object LoadDataTemplate ()
            {
                // This returns null when parentValues is null or no name scope along it holds that
                // name.
                var listView = FindReference ("SfListView");

                var root = new Grid {
                    Margin = new Thickness (0),
                    Padding = new Thickness (0, 0, 8, 0),
                    HeightRequest = 55d,
                    RowSpacing = 0d
                };
                // The "." path hands the whole row item to the converter, and the list view goes
                // in as its parameter, so the converter can pick a colour from the item's place in
                // the list.
                root.SetBinding (VisualElement.BackgroundColorProperty, new Binding (".", converter: FindResource ("indexToColorConverterResource") as IValueConverter, converterParameter: listView));

                var tapGesture = new TapGestureRecognizer ();
                // The row's own BindingContext is the item, so the command path is read from the
                // list view's BindingContext instead.
                tapGesture.SetBinding (TapGestureRecognizer.CommandProperty, new Binding ("BindingContext.EditBloodGlucoseCommand", source: listView));
                // The tapped item itself is passed as the command argument.
                tapGesture.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
                root.GestureRecognizers.Add (tapGesture);

                root.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
                root.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
                // The column weights are 2, 2, 3 and 1, out of 8 star units. The state gets 2/8 of
                // the width left after the 8 unit right padding, the value 2/8, the date 3/8 and
                // the button 1/8.
                root.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                root.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) });
                root.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });
                root.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

                var dateLabel = new Label {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow (dateLabel, 0);
                Grid.SetColumn (dateLabel, 2);
                // LocalDateTime turns the stored offset time into device local time. The format
                // string starts with a space, so the shown text does too.
                dateLabel.SetBinding (Label.TextProperty, new Binding ("TestDate.LocalDateTime", stringFormat: "{0: dd MMMM yyyy HH:mm}"));
                root.Children.Add (dateLabel);

                var valueLayout = new StackLayout {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow (valueLayout, 0);
                Grid.SetColumn (valueLayout, 1);

                var valueLabel = new Label {
                    TextColor = Color.Orange
                };
                valueLabel.SetBinding (Label.TextProperty, new Binding ("Value"));
                valueLayout.Children.Add (valueLabel);

                var warningIcon = new Label {
                    FontFamily = FindFontFamily ("FontAwesome"),
                    Text = "\uF06A",
                    TextColor = Color.Orange,
                    TranslationY = 5d
                };
                valueLayout.Children.Add (warningIcon);
                root.Children.Add (valueLayout);

                var stateLabel = new Label {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow (stateLabel, 0);
                Grid.SetColumn (stateLabel, 0);
                stateLabel.SetBinding (Label.TextProperty, new Binding ("TestState.Name"));
                root.Children.Add (stateLabel);

                var deleteButton = new Button {
                    Padding = new Thickness (0),
                    BackgroundColor = Color.Transparent
                };
                // No row is set, so the button stays in the default row 0 beside the labels.
                Grid.SetColumn (deleteButton, 3);
                deleteButton.SetBinding (Button.CommandProperty, new Binding ("BindingContext.DeleteCommand", source: listView));
                // The delete command gets the row item as its argument, the same as the tap
                // gesture.
                deleteButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
                deleteButton.FontFamily = FindFontFamily ("FontAwesome");
                deleteButton.FontSize = Device.GetNamedSize (NamedSize.Large, typeof(Button));
                deleteButton.Text = "\uF2ED";
                deleteButton.TextColor = Color.Red;
                root.Children.Add (deleteButton);

                return root;
            }

            private object FindReference (string name)
            {
                if (parentValues == null)
                    return null;

                // Entries that are not BindableObject are skipped. The first name scope that
                // resolves the name wins, in parentValues order.
                foreach (var parent in parentValues.OfType<BindableObject> ()) {
                    var scope = NameScope.GetNameScope (parent);
                    var value = scope?.FindByName (name);
                    if (value != null)
                        return value;
                }
                return null;
            }

            private object FindResource (string key)
            {
                if (parentValues != null) {
                    // Resources on earlier parentValues elements take precedence over later ones
                    // and over application resources.
                    foreach (var parent in parentValues.OfType<VisualElement> ()) {
                        if (parent.Resources != null && parent.Resources.TryGetValue (key, out var value))
                            return value;
                    }
                }

                // This is only reached when no element resource matched. Null is the result when
                // the application has no such key either.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var appValue))
                    return appValue;
                return null;
            }

            private string FindFontFamily (string key)
            {
                var resource = FindResource (key);
                // The implicit conversion from OnPlatform<string> yields the value for the current
                // platform. Any other non-string resource becomes null.
                if (resource is OnPlatform<string> onPlatform)
                    return onPlatform;
                return resource as string;
            }
        }
    }
}
