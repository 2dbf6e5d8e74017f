/*
 * Builds the blood glucose chart data for the current user and shares the chart currently on
 * screen. On navigation it loads the user's non-deleted readings from Realm, oldest first, drops
 * those whose test state code is "801", and exposes them for binding. Sharing needs the view to
 * supply GetCurrentlyVisibleChartStream. The image bytes are embedded as base64 in a small HTML
 * page, which is gzipped, base64-encoded and posted to the server. The returned path is joined to
 * the server base address and handed to the platform share sheet, and a null result from the
 * upload stops the share with an alert.
 */
namespace JalviVo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Flurl.Http;
    using Helpers;
    using MvvmHelpers;
    using Prism.Commands;
    using Prism.Navigation;
    using Prism.Services;
    using Models;
    using Realms;
    using Xamarin.Essentials;

    public class CGMChartPageViewModel : ViewModelBase
    {
        private readonly Realm _realm;

        private Func<Stream> _getCurrentlyVisibleChartStream;
        /// <summary>
        /// Set by the view; ShareChartAsync does nothing when it is null and disposes each stream
        /// it returns.
        /// </summary>
        public Func<Stream> GetCurrentlyVisibleChartStream
        {
            get => _getCurrentlyVisibleChartStream;
            set
            {
                if (Equals(GetCurrentlyVisibleChartStream, value))
                    return;
                _getCurrentlyVisibleChartStream = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _shareChartCommand;
        public DelegateCommand ShareChartCommand
        {
            get => _shareChartCommand;
            set
            {
                if (Equals(_shareChartCommand, value))
                    return;
                _shareChartCommand = value;
                OnPropertyChanged();
            }
        }

        private ObservableCollection<string> _bloodGlucoseChartTypes;
        public ObservableCollection<string> BloodGlucoseChartTypes
        {
            get => _bloodGlucoseChartTypes;
            set
            {
                if (Equals(BloodGlucoseChartTypes, value))
                    return;
                SetProperty(ref _bloodGlucoseChartTypes, value);
                OnPropertyChanged();
            }
        }
        private IList<BloodGlucose> _bloodGlucoses;
        public IList<BloodGlucose> BloodGlucoses
        {
            get => _bloodGlucoses;
            set
            {
                if (Equals(BloodGlucoses, value))
                    return;
                SetProperty(ref _bloodGlucoses, value);
                OnPropertyChanged();
            }
        }

        public CGMChartPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService, IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);

            ShareChartCommand = new DelegateCommand(ShareChartAsync);

            // Four fixed labels offered as chart types.
            BloodGlucoseChartTypes = new ObservableCollection<string>() { "ستونی", "میله ای", "سطحی", "خطی" };
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Ascending TestDate order gives the readings in time order for the chart, unlike the
            // newest-first lists elsewhere.
            var bloodGlucoses = _realm.All<BloodGlucose>().Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderBy(b => b.TestDate).ToList();
            bloodGlucoses.RemoveAll(b=>b.TestState.Code=="801");
            BloodGlucoses = new ObservableRangeCollection<BloodGlucose>(bloodGlucoses);
        }

        private async void ShareChartAsync()
        {
            try
            {
                IsBusy = true;

                if (GetCurrentlyVisibleChartStream != null)
                {
                    using (var stream = GetCurrentlyVisibleChartStream())
                    {
                        // The length is cast to int, so the image must fit in an int-sized array.
                        var byteArray = new byte[stream.Length];
                        using (var reader = new BinaryReader(stream))
                        {
                            // Position is reset to 0 because a stream that has just been written
                            // sits at its end, and ReadBytes would then return no bytes.
                            reader.BaseStream.Position = 0;
                            byteArray = reader.ReadBytes((int)stream.Length);
                        }

                        var base64Image = Convert.ToBase64String(byteArray);

                        var html =
                            $@"<html><body>
                    <img src=""data:image/jpeg;base64,{base64Image}"" />
                    </body></html>";

                        // SaveHtmlToServerAsync returns null on an HTTP failure; that case ends
                        // here with an alert and nothing is shared.
                        var fileUri = await SaveHtmlToServerAsync(html);

                        if (fileUri == null)
                        {
                            await _pageDialogService.DisplayAlertAsync(null, "این سرویس در حال حاضر در دسترس نمی باشد، لطفا مجددا تلاش کنید", "تایید");
                            IsBusy = false;
                            return;
                        }

                        // The share carries the server URI, not the image bytes.
                        await Share.RequestAsync(new ShareTextRequest
                        {
                            Uri = fileUri,
                            Subject = "نمودار قند خون",
                            Title = "نمودار قند خون"
                        });
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Uploads the compressed page and turns the server's reply into an absolute URI, or
        /// returns null when Flurl reports an HTTP failure; other exception types are not caught
        /// here.
        /// </summary>
        private async Task<string> SaveHtmlToServerAsync(string html)
        {
            var request = new ServerRequest<string>(CompressString(html));

            string fileUri;

            try
            {
                fileUri = await $"{AppConstants.SaveHtmlUri}".WithOAuthBearerToken(Settings.CurrentUserToken).PostJsonAsync(request).ReceiveString();
            }
            catch (FlurlHttpException exception)
            {
                // Call.Completed means a response arrived, so its body can be read and logged
                // together with the request body; without a response only null is returned.
                if (exception.Call.Completed)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId},
                        {"RequestBody", exception.Call.RequestBody},
                        {"ResponseBody", await exception.Call.Response.Content.ReadAsStringAsync()},
                    });
                }

                return null;
            }
            // Keeps the reply from index 2 up to, but not including, its last character: a
            // 10-character reply yields the 7 characters at indexes 2 to 8. A reply shorter than 3
            // characters makes Substring throw.
            var normalUri = fileUri.Substring(2, fileUri.Length - 3);

            return $"{AppConstants.ServerBaseUri}{normalUri}";
        }
        /// <summary>
        /// Encodes html as UTF-8, gzips it and returns the compressed bytes as base64 text, so the
        /// request body stays a plain string.
        /// </summary>
        internal static string CompressString(string html)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(html);

            using (var stream = new MemoryStream())
            {
                // Disposing the GZipStream before ToArray flushes its buffered data and trailer
                // into the MemoryStream; ToArray still works on a MemoryStream after it has been
                // closed.
                using (var zipper = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Compress))
                {
                    zipper.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
