// Stands in for Google Play services' SMS Retriever (SmsRetriever, SmsRetrieverClient, Statuses, Tasks.Task); AndroidHost.DeliverSms plays the incoming SMS.
namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object { }
}

namespace Android.Gms.Common.Apis
{
    public static class CommonStatusCodes
    {
        public const int Success = 0;
        public const int Timeout = 15;
    }

    public class Statuses : Java.Lang.Object, Android.OS.IParcelable
    {
        public Statuses(int statusCode) { StatusCode = statusCode; }
        public int StatusCode { get; }
        public override string ToString() => "Status{statusCode=" + StatusCode + "}";
    }
}

namespace Android.Gms.Auth.Api.Phone
{
    public static class SmsRetriever
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";

        public static SmsRetrieverClient GetClient(Android.Content.Context context) => new SmsRetrieverClient();
    }

    public class SmsRetrieverClient : Java.Lang.Object
    {
        // Starts one retrieval: the next AndroidHost.DeliverSms is broadcast to the app.
        public Android.Gms.Tasks.Task StartSmsRetriever()
        {
            Android.App.AndroidHost.SmsRetrieverStarted();
            return new Android.Gms.Tasks.Task();
        }
    }
}
