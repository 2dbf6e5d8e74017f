// Stands in for Rg.Plugins.Popup's navigation extensions: the app imports their namespace (ArticleSearchPage) but calls none of them.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
