/*
 * Shows an HTML file in a web view. The title comes from localized resources, and on each
 * navigation the file path passed under "htmlFilePath" becomes the bound HtmlSource. The
 * "fromDate" and "toDate" entries are cast straight to DateTime, so a missing or non-DateTime
 * value makes the cast throw before the source is set.
 */
using System;

using Prism.Navigation;
using Prism.Services;

using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    public class MyBloodGlucoseWebViewPageViewModel : ViewModelBase
    {
        private WebViewSource _htmlSource;

        public MyBloodGlucoseWebViewPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(
                navigationService,
                pageDialogService,
                deviceService)
        {
            Title = Strings.Resources.MyBloodGlucoseNotebook;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var fromDate = (DateTime)parameters["fromDate"];
            var toDate = (DateTime)parameters["toDate"];

            var htmlFilePath = (string)parameters["htmlFilePath"];

            // The string converts implicitly to a URL-based WebViewSource, so the file path is
            // loaded as a URL.
            HtmlSource = htmlFilePath;
        }

        public WebViewSource HtmlSource
        {
            get => _htmlSource;
            set
            {
                if (Equals(_htmlSource, value))
                    return;

                SetProperty(ref _htmlSource, value);
                OnPropertyChanged();
            }
        }
    }
}
