// Stands in for Prism's DryIoc application base (Prism.DryIoc.Forms), which no registry serves; the container behind it is Microsoft.Extensions.DependencyInjection.
namespace Prism.DryIoc
{
    /// <summary>The base class of the app: builds the container, registers and starts the app.</summary>
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer = null)
            : base(initializer)
        {
        }
    }
}
