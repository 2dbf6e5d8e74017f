/*
 * Builds, in code, the row view for one HbA1c reading in a list: a four-column grid showing test
 * state, HbA1c value and test time, with a trailing delete icon button. Tapping the row or the
 * button runs a command read from the BindingContext of the element named "SfListView", with the
 * row's item as the parameter. Converters, the icon font and that element are looked up through
 * parentValues, then application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
	public partial class DailyBloodGlucosePage : ContentPage
	{
		private sealed partial class HbA1cItemTemplate
		{
			internal object LoadDataTemplate ()
			{
				var grid = new Grid {
					Margin = new Thickness (0.0),
					Padding = new Thickness (0.0, 0.0, 8.0, 0.0)
				};
				// The list element is passed as the converter parameter, not as the source, so the
				// converter gets both the item and the list. A missing resource leaves the
				// converter null.
				grid.SetBinding (VisualElement.BackgroundColorProperty,
					new Binding (".", BindingMode.Default, (IValueConverter)FindResource ("indexToColorConverterResource"), FindReference ("SfListView")));
				grid.HeightRequest = 55.0;
				grid.RowSpacing = 0.0;

				var tapGestureRecognizer = new TapGestureRecognizer ();
				// The source is the list element, so the path reaches the list's BindingContext
				// rather than the row's item.
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty,
					new Binding ("BindingContext.EditBloodGlucoseCommand", BindingMode.Default, null, null, null, FindReference ("SfListView")));
				// "." passes the whole item, so the command knows which reading was tapped.
				tapGestureRecognizer.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
				grid.GestureRecognizers.Add (tapGestureRecognizer);

				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1.0, GridUnitType.Star) });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
				// The star widths 2:2:2:1 give each text column 2/7 of the width left after
				// padding and spacing, and the button 1/7.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2.0, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2.0, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (2.0, GridUnitType.Star) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1.0, GridUnitType.Star) });

				var testDateLabel = new Label ();
				testDateLabel.SetBinding (Label.TextProperty,
					new Binding ("TestDate", BindingMode.Default, (IValueConverter)FindResource ("dateTimeToTimeStringConverterResource")));
				testDateLabel.TextColor = Color.Black;
				testDateLabel.VerticalOptions = LayoutOptions.Center;
				testDateLabel.VerticalTextAlignment = TextAlignment.Center;
				// The arguments are column then row: state goes in column 0, value in 1, time in 2
				// and the button in 3. The order of adding only sets z-order.
				grid.Children.Add (testDateLabel, 2, 0);

				var hbA1cLabel = new Label ();
				hbA1cLabel.SetBinding (Label.TextProperty, new Binding ("HbA1c"));
				hbA1cLabel.TextColor = Color.Black;
				hbA1cLabel.VerticalOptions = LayoutOptions.Center;
				grid.Children.Add (hbA1cLabel, 1, 0);

				var testStateLabel = new Label ();
				testStateLabel.SetBinding (Label.TextProperty, new Binding ("TestState.Name"));
				testStateLabel.TextColor = Color.Black;
				testStateLabel.VerticalOptions = LayoutOptions.Center;
				testStateLabel.VerticalTextAlignment = TextAlignment.Center;
				grid.Children.Add (testStateLabel, 0, 0);

				var deleteButton = new Button {
					Padding = new Thickness (0.0),
					BackgroundColor = Color.Transparent
				};
				deleteButton.SetBinding (Button.CommandProperty,
					new Binding ("BindingContext.DeleteBloodGlucoseCommand", BindingMode.Default, null, null, null, FindReference ("SfListView")));
				deleteButton.SetBinding (Button.CommandParameterProperty, new Binding ("."));
				deleteButton.FontFamily = (string)FindResource ("FontAwesome");
				deleteButton.FontSize = Device.GetNamedSize (NamedSize.Large, typeof (Button));
				// Renders as an icon only if the "FontAwesome" resource resolved to a font family.
				deleteButton.Text = "\uF2ED";
				deleteButton.TextColor = Color.Red;
				grid.Children.Add (deleteButton, 3, 0);

				return grid;
			}

			private object FindResource (string key)
			{
				// The first parent that holds the key wins. An element's own Resources are checked
				// before the parent is tried as a dictionary. If nothing matches, the result is
				// null.
				if (parentValues != null) {
					foreach (var parent in parentValues) {
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var resource))
							return resource;
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue (key, out var dictionaryResource))
							return dictionaryResource;
					}
				}
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue (key, out var applicationResource))
					return applicationResource;
				return null;
			}

			/// <summary>
			/// Returns the first named match from the parents' name scopes, or null if there is
			/// none.
			/// </summary>
			private object FindReference (string name)
			{
				if (parentValues == null)
					return null;
				foreach (var parent in parentValues) {
					if (parent is BindableObject bindable) {
						var found = NameScope.GetNameScope (bindable)?.FindByName (name);
						if (found != null)
							return found;
					}
				}
				return null;
			}
		}
	}
}
