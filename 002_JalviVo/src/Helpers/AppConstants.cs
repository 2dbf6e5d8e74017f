using System;

namespace JalviVo.Helpers
{
    public static class AppConstants
    {
        /// <summary>
        /// If a path is ever added to this base, end it with a slash, or every relative path below
        /// replaces its last segment. The JALVIVO_SERVER_URL setting, when set, points it at
        /// another server.
        /// </summary>
        public static Uri ServerBaseUri => new Uri(Environment.GetEnvironmentVariable("JALVIVO_SERVER_URL") ?? "https://health-tracker.example");

        /// <summary>
        /// This Uri has no trailing slash, so resolving another relative path against it would
        /// replace "odata" rather than extend it; TicketUri below is built from the base with the
        /// full path.
        /// </summary>
        public static Uri OdataServiceUri => new Uri(ServerBaseUri, "odata");
        public static Uri AuthenticationUri => new Uri(ServerBaseUri, "oauth/token");

        public static Uri RegisterUserUri => new Uri(ServerBaseUri, "api/app/RegisterUser");
        public static Uri ResetPasswordUri => new Uri(ServerBaseUri, "api/security/RemindPassword");

        public static Uri EditUserUri => new Uri(ServerBaseUri, "api/app/EditUser");

        public static Uri TicketUri => new Uri(ServerBaseUri, "odata/Ticket");

        public static Uri ConvertToPdfUri => new Uri(ServerBaseUri, "api/app/RenderPdf");

        public static Uri SaveHtmlUri => new Uri(ServerBaseUri, "api/app/SaveHtml");

        public static Uri ChangePasswordUri => new Uri(ServerBaseUri, "api/security/ChangePassword");

        public static Uri CheckOnlineUri => new Uri(ServerBaseUri, "general/checkonline");

        public static Uri MedicalDevicePictureUri => new Uri(ServerBaseUri, "api/app/MedicalDevicePicture");

        public static Uri VerifyPhoneNumberUri => new Uri(ServerBaseUri, "api/phone/VerifyPhoneNumber");

        public static Uri GetUserPassWithVerificationCodeUri => new Uri(ServerBaseUri, "api/app/GetUserPassBySms");

        public static Uri PlaceOrderUri => new Uri(ServerBaseUri, "api/app/PlaceOrder");
        public static Uri CurrentOrderUri => new Uri(ServerBaseUri, "api/app/CurrentOrder");
        public static Uri OrderDetailInfoUri => new Uri(ServerBaseUri, "api/app/OrderDetailInfo");
        public static Uri FinalizeUri => new Uri(ServerBaseUri, "api/app/FinalizeOrder");

        public static Uri SetDeviceAssignmentUri => new Uri(ServerBaseUri, "api/app/SetDeviceAssignment");

        public static Uri GetVolumeSyncUri => new Uri(ServerBaseUri, "api/SyncGeneral/GetVolume");

        public static Uri DuplicateOrderUri => new Uri(ServerBaseUri, "api/app/DuplicateOrder");
        /// <summary>
        /// Unlike the members above this is a plain static string field, a name rather than an
        /// address.
        /// </summary>
        public static string ApiCallPolicyKey = "ApiCallRequestPolicy";
    }
}
