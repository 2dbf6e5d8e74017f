// Stands in for Prism's application model interfaces (Prism.Forms, namespace Prism.AppModel), which no registry serves.
namespace Prism.AppModel
{
    /// <summary>Told when the app goes to the background and comes back (on the shown page and its view model).</summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }

    /// <summary>Told when the page appears and disappears (on the page and its view model).</summary>
    public interface IPageLifecycleAware
    {
        void OnAppearing();

        void OnDisappearing();
    }

    /// <summary>The platform the app runs on, as Device.RuntimePlatform names it.</summary>
    public enum RuntimePlatform
    {
        Android,
        iOS,
        GTK,
        macOS,
        Tizen,
        UWP,
        WPF,
        Unknown
    }
}
