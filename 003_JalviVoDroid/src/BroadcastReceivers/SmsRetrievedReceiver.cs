using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.Phone;
using Android.Gms.Common.Apis;
using JalviVo.Helpers;

namespace JalviVo.Droid.BroadcastReceivers
{
    /// <summary>
    /// Receives the SMS that the SMS Retriever waited for and hands its 4-digit code to the
    /// verification page; a retriever that timed out is reported so the page can listen again.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { SmsRetriever.SmsRetrievedAction })]
    public class SmsRetrievedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            var status = (Statuses)intent.Extras?.Get(SmsRetriever.ExtraStatus);
            switch (status?.StatusCode)
            {
                case CommonStatusCodes.Success:
                    var code = Regex.Match(intent.Extras.GetString(SmsRetriever.ExtraSmsMessage) ?? "", @"\b\d{4}\b").Value;
                    this.Send(Events.SmsRecieved, code);
                    break;
                case CommonStatusCodes.Timeout:
                    this.Send(Events.SmsRetrieverTimedOut, string.Empty);
                    break;
            }
        }
    }
}
