// Stands in for Prism's ViewModelLocator (Prism.Forms, namespace Prism.Mvvm), which no registry serves.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    /// <summary>
    /// AutowireViewModel="True" on a page or view sets its BindingContext to its view model from the
    /// container: the one registered with RegisterForNavigation, or by convention
    /// "N.Views.XPage" → "N.ViewModels.XPageViewModel" ("N.Views.XView" → "N.ViewModels.XViewModel") in the
    /// same assembly. The view model's INavigationService navigates from that page.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            return (bool?)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
            {
                Autowire(bindable);
            }
        }

        private static void Autowire(BindableObject view)
        {
            var app = Application.Current as PrismApplicationBase;
            if (app == null)
            {
                Console.WriteLine("[Prism] " + view.GetType().Name + " asks for its view model, but the application is not a Prism application.");
                return;
            }
            var viewModelType = app.Registry.GetViewModelType(view.GetType()) ?? FindViewModelType(view.GetType());
            if (viewModelType == null)
            {
                return;
            }
            var navigation = PageNavigationService.Create(app.Container, view as Page, view as Element);
            view.BindingContext = app.Container.Resolve(viewModelType, (typeof(INavigationService), navigation));
        }

        private static Type FindViewModelType(Type viewType)
        {
            var name = viewType.FullName;
            if (name == null || !name.Contains(".Views."))
            {
                return null;
            }
            name = name.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + "ViewModel")
                ?? (name.EndsWith("View", StringComparison.Ordinal) ? viewType.Assembly.GetType(name + "Model") : null);
        }
    }
}
