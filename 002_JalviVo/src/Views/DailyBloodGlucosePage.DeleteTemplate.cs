/*
 * Builds a row template whose whole area, filled with the accent colour, acts as a delete button
 * with a centred white icon. A tap runs the delete command from the list view's binding context
 * and passes the tapped item as the parameter.
 */
using JalviVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class DailyBloodGlucosePage : ContentPage
    {
        private DataTemplate CreateDeleteTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new Grid
                {
                    BackgroundColor = (Color)FindResource("accentColorResource"),
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };

                var deleteTap = new TapGestureRecognizer();
                // Using SfListView as the binding source makes the command come from the list's
                // context rather than the row's own item.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeleteBloodGlucoseCommand", source: SfListView));
                // "." binds the parameter to the row's BindingContext, which is the item to
                // delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                container.GestureRecognizers.Add(deleteTap);

                // This inner grid centres the icon, while the outer grid fills the row and stays
                // the tap target.
                var iconGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                var deleteIcon = new Label
                {
                    FontFamily = (string)FindResource("FontAwesome"),
                    FontSize = 22,
                    Text = "\uF2ED",
                    TextColor = Color.White
                };

                iconGrid.Children.Add(deleteIcon);
                container.Children.Add(iconGrid);

                return container;
            });
        }
    }
}
