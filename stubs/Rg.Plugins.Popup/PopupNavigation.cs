// Stands in for Rg.Plugins.Popup's PopupNavigation: keeps the stack of popups shown over the current page and pushes and pops them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Lazy<IPopupNavigation> s_instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => s_instance.Value;
    }

    sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushing;
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popping;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

        // Shows the page over the current one: it joins the app's element tree so resources and bindings resolve,
        // and is enabled as its renderer would enable it, so its alerts go out.
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("This popup is already shown.");
            Pushing?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            var animation = animate ? page.Animation : null;
            animation?.Preparing(page.Content, page);
            if (page.Parent == null)
                page.Parent = Application.Current;
            // No native view is made here; the library has the platform's popup layer draw the
            // page, while this stub only marks it enabled.
            page.IsPlatformEnabled = true;
            _stack.Add(page);
            page.SendAppearing();
            if (animation != null)
                await animation.Appearing(page.Content, page);
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }

        public Task PopAsync(bool animate = true)
        {
            // The library throws IndexOutOfRangeException here instead, so a catch written for
            // that type will not catch this.
            if (_stack.Count == 0)
                throw new InvalidOperationException("No popup is shown.");
            return RemovePageAsync(_stack[_stack.Count - 1], animate);
        }

        // Closes every popup, the top one first.
        public async Task PopAllAsync(bool animate = true)
        {
            // With no popup shown this returns at once, where the library's PopAllAsync throws.
            foreach (var page in Enumerable.Reverse(_stack).ToList())
                await RemovePageAsync(page, animate);
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (!_stack.Contains(page))
                throw new InvalidOperationException("This popup is not shown.");
            Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            var animation = animate ? page.Animation : null;
            if (animation != null)
                await animation.Disappearing(page.Content, page);
            page.SendDisappearing();
            _stack.Remove(page);
            animation?.Disposing(page.Content, page);
            if (page.Parent == Application.Current)
                page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
        }
    }
}
