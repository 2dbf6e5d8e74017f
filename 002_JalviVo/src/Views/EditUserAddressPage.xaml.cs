/*
 * Shows a map on which the user views and picks the position of an address. When the page is
 * navigated to, a "UserAddress" parameter with stored "lat,lng" text gets a pin and a 500 m view.
 * Without one, MoveCameraToCurrentUserLocation centres on a device location fix, or on a fixed
 * fallback position. Tapping the map replaces the pins with the tapped point and writes it to the
 * view model's GeoLocation in the same text form. The page expects its BindingContext to be an
 * EditUserAddressPageViewModel.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using JalviVo.ViewModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditUserAddressPage : ContentPage, INavigatedAware
    {
        public EditUserAddressPage()
        {
            InitializeComponent();
        }


        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// The interface method returns void, so this handler is async void and an exception here,
        /// such as a failed parse, does not reach the caller.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("UserAddress"))
            {
                // The cast throws if the parameter holds some other type.
                var address = (Models.UserAddress) parameters["UserAddress"];
                if (address.GEOLocation != null)
                {
                    // The stored text must be "lat,lng", the same form Map_OnMapClicked writes, with
                    // invariant-culture numbers. Fewer than two parts, or a part that is no such
                    // number, throws.
                    var geoStrings = address.GEOLocation.Split(',');
                    var latitude = Convert.ToDouble(geoStrings[0].Trim(), CultureInfo.InvariantCulture);
                    var longtitude = Convert.ToDouble(geoStrings[1].Trim(), CultureInfo.InvariantCulture);
                    var pos = new Position(latitude, longtitude);
                    mapControl.Pins.Add(new Pin {Position = pos, Label = ""});
                    // The saved point gets a tighter 500 m radius than the 2000 m used for a live
                    // location fix.
                    var mSpan = MapSpan.FromCenterAndRadius(pos, new Distance(500));
                    mapControl.MoveToRegion(mSpan);
                }
                else
                   await MoveCameraToCurrentUserLocation();
            }
            else
                await MoveCameraToCurrentUserLocation();
        }

        private async Task MoveCameraToCurrentUserLocation()
        {
            try
            {
                // A null result leaves the camera where it is.
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));

                if (location != null)
                {
                    var mSpan = MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude),
                        new Distance(2000));
                    mapControl.MoveToRegion(mSpan);
                    // The my-location dot and button are enabled only after a successful fix, not
                    // on the fallback paths.
                    mapControl.MyLocationEnabled = true;
                    mapControl.UiSettings.MyLocationButtonEnabled = true;
                }
            }
            catch (FeatureNotSupportedException)
            {
                // An unsupported feature or a denied permission falls back without notice to a
                // fixed position and a wider 7000 m radius.
                var mSpan = MapSpan.FromCenterAndRadius(new Position(35.71723, 51.395049), new Distance(7000));
                mapControl.MoveToRegion(mSpan);
            }
            catch (PermissionException)
            {
                var mSpan = MapSpan.FromCenterAndRadius(new Position(35.71723, 51.395049), new Distance(7000));
                mapControl.MoveToRegion(mSpan);
            }
            catch (Exception ex)
            {
                var mSpan = MapSpan.FromCenterAndRadius(new Position(35.71723, 51.395049), new Distance(7000));
                mapControl.MoveToRegion(mSpan);
                // Other errors use the same fallback but also show the exception type and message.
                await DisplayAlert(ex.GetType().ToString(),ex.Message, "تایید");
            }
        }

        private void Map_OnMapClicked(object sender, MapClickedEventArgs e)
        {
            // Clearing first leaves only the tapped pin, so the pin placed from the saved address
            // is removed too.
            mapControl.Pins.Clear();
            // Invariant formatting keeps the decimal point culture-independent, e.g. 12.5 and
            // -3.25 become "12.5,-3.25", which OnNavigatedTo can parse back.
            mapControl.Pins.Add(new Pin {Position = new Position(e.Point.Latitude, e.Point.Longitude), Label = ""});
            ((EditUserAddressPageViewModel)BindingContext).GeoLocation = FormattableString.Invariant($"{e.Point.Latitude},{e.Point.Longitude}");
           
        }
    }
}
