/*
 * Exposes closing the app behind an interface, so callers need not know how it is done.
 */
namespace JalviVo.Services.Interfaces
{
    public interface ICommonServices
    {
        void CloseApp();
    }
}
