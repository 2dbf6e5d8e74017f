// Stands in for Prism's IPageAware (Prism.Forms, namespace Prism.Common), which no registry serves.
using Xamarin.Forms;

namespace Prism.Common
{
    /// <summary>A service bound to one page (the navigation service of a page and its view model).</summary>
    public interface IPageAware
    {
        Page Page { get; set; }
    }
}
