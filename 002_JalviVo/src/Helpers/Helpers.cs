/*
 * SMS retrieval event identifiers and a constant service endpoint address.
 */
namespace JalviVo.Helpers
{
    public enum Events
    {
        SmsRecieved,
        SmsRetrieverTimedOut,
    }

    internal static class Secrets
    {
        internal const string AppServiceEndpoint = "https://appservice.example/";
    }
}
