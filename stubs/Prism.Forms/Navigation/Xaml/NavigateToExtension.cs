// Stands in for Prism's NavigateTo markup extension (Prism.Forms, namespace Prism.Navigation.Xaml), which no registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prism.Navigation.Xaml
{
    /// <summary>
    /// {prism:NavigateTo Name=X} gives a command that navigates to X from the page that holds the
    /// element it is set on (found through the element's parents when the command runs).
    /// </summary>
    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : IMarkupExtension<ICommand>
    {
        public string Name { get; set; }

        public bool? UseModalNavigation { get; set; }

        public bool Animated { get; set; } = true;

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var elements = new List<object>();
            if (target?.TargetObject != null)
            {
                elements.Add(target.TargetObject);
            }
            elements.AddRange(GetParentObjects(target));
            return new NavigateToCommand(Name, UseModalNavigation, Animated, elements);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        /// <summary>The XAML parser's parent objects (IProvideParentValues is internal to Xamarin.Forms).</summary>
        private static IEnumerable<object> GetParentObjects(IProvideValueTarget target)
        {
            var property = target?.GetType().GetInterfaces()
                .Where(i => i.Name == "IProvideParentValues")
                .Select(i => i.GetProperty("ParentObjects"))
                .FirstOrDefault(p => p != null);
            return (property?.GetValue(target) as IEnumerable)?.Cast<object>().Where(o => o != null) ?? Enumerable.Empty<object>();
        }

        private sealed class NavigateToCommand : ICommand
        {
            private readonly string _name;
            private readonly bool? _useModalNavigation;
            private readonly bool _animated;
            private readonly List<object> _elements;
            private bool _navigating;

            public NavigateToCommand(string name, bool? useModalNavigation, bool animated, List<object> elements)
            {
                _name = name;
                _useModalNavigation = useModalNavigation;
                _animated = animated;
                _elements = elements;
            }

            public event EventHandler CanExecuteChanged;

            public bool CanExecute(object parameter)
            {
                return !_navigating;
            }

            public async void Execute(object parameter)
            {
                if (!(Application.Current is PrismApplicationBase app))
                {
                    Console.WriteLine("[Prism] NavigateTo " + _name + ": the application is not a Prism application.");
                    return;
                }
                var page = _elements.OfType<Element>().Select(PageUtilities.FindPage).FirstOrDefault(p => p != null);
                var navigation = PageNavigationService.Create(app.Container, page, null);
                SetNavigating(true);
                try
                {
                    // This stub passes on the command parameter only when it is an
                    // INavigationParameters and drops any other value, while Prism's extension
                    // also turns other parameter values, such as its XAML NavigationParameter
                    // items, into navigation parameters.
                    await navigation.NavigateAsync(_name, parameter as INavigationParameters, _useModalNavigation, _animated);
                }
                finally
                {
                    SetNavigating(false);
                }
            }

            private void SetNavigating(bool navigating)
            {
                _navigating = navigating;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
