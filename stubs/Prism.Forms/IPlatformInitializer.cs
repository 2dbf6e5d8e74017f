// Stands in for Prism's IPlatformInitializer (Prism.Forms), which no registry serves.
using Prism.Ioc;

namespace Prism
{
    /// <summary>Lets the platform head register its services before the app registers its own.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
