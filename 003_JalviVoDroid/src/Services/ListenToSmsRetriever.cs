/*
 * Starts the Play Services SMS Retriever with the application context, then computes the app's
 * signatures and shows the first one in a long toast.
 */
using Android.Gms.Auth.Api.Phone;
using JalviVo.Services.Interfaces;
using System;
using Xamarin.Essentials;

namespace JalviVo.Droid.Services
{
    public class ListenToSmsRetriever : ISmsRetriever
    {
        #region Public Methods 

        public void ListenForOtpCode()
        {
            var client = SmsRetriever.GetClient(Platform.AppContext);
            client.StartSmsRetriever();
            var appSignatureHelper = new AppSignatureHelper(Platform.AppContext);
            var values = appSignatureHelper.GetAppSignatures();
            // Index 0 is read directly, so at least one signature must be returned.
            Android.Widget.Toast.MakeText(Platform.AppContext, values[0], Android.Widget.ToastLength.Long).Show();
        }
        #endregion
    }
}
