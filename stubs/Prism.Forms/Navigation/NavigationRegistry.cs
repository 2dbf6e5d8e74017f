// Stands in for Prism's page registry for navigation (Prism.Forms), which no registry serves.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    /// <summary>Page names used in navigation URIs, their page types, and view models bound to a page type at registration.</summary>
    internal sealed class NavigationRegistry
    {
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>(StringComparer.Ordinal);
        private readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        public void Register(string name, Type page, Type viewModel)
        {
            lock (_pages)
            {
                _pages[name] = page;
                if (viewModel != null)
                {
                    _viewModels[page] = viewModel;
                }
            }
        }

        public Type GetPageType(string name)
        {
            lock (_pages)
            {
                return _pages.TryGetValue(name, out var type) ? type : null;
            }
        }

        public string GetName(Type page)
        {
            lock (_pages)
            {
                return _pages.Where(p => p.Value == page).Select(p => p.Key).FirstOrDefault();
            }
        }

        public Type GetViewModelType(Type page)
        {
            lock (_pages)
            {
                return _viewModels.TryGetValue(page, out var type) ? type : null;
            }
        }
    }
}
