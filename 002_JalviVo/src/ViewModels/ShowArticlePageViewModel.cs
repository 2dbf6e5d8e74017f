/*
 * Shows a single Knowledge article. On navigation it reads the article passed under the "Article"
 * key. It wraps the article's Contents HTML in a right-to-left div as an HtmlWebViewSource for a
 * web view and uses the article's Title as the page title.
 */
using JalviVo.Models;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    public class ShowArticlePageViewModel : ViewModelBase
    {
        private WebViewSource _articleContent;

        public ShowArticlePageViewModel(INavigationService navigationService,
                                      IPageDialogService pageDialogService,
                                      IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
        }

        public WebViewSource ArticleContent
        {
            get => _articleContent;
            set
            {
                // Returning early when the same source is assigned again means no change
                // notification fires and the web view is not told to reload.
                if (Equals(_articleContent, value)) { return; }
                SetProperty(ref _articleContent, value);
                OnPropertyChanged();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var article = (Knowledge)parameters["Article"];
            // Contents is inserted as raw markup inside the div, so any HTML it carries is
            // rendered, and the div makes the whole body lay out right to left.
            ArticleContent = new HtmlWebViewSource() { Html = $"<div style=\"direction:rtl\">{article.Contents}</div>" };
            Title = article.Title;
        }
    }
}
