/*
 * Starts listening for an incoming one-time code and returns nothing to the caller.
 */
namespace JalviVo.Services.Interfaces
{
    public interface ISmsRetriever
    {
        void ListenForOtpCode();
    }
}
