/*
 * Outcomes of verifying a phone number, each with a Persian message for display; Successful is 0
 * and is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public enum VerifyPhoneNumberResult
    {
        [Display(Name = "موفق")]
        Successful,
        [Display(Name = "قالب شماره موبایل نادرست است")]
        IncorrectPhoneNumber,
        [Display(Name = "خطای داخلی")]
        InternalError,
        [Display(Name = "شماره تلفن وارد شده امکان دریافت پیامک از سیستم را ندارد و یا شماره صحیحی نمی باشد.")]
        SmsSendErrorWrongNumberOrAdvertisementForbidden,
        [Display(Name = "سرویس ارسال پیامک سرور با مشکل مواجه شده است. لطفا چند دقیقه دیگر مجددا تلاش نمایید.")]
        SmsSendErrorServerUnavilableOrOtherErrors,
        /// <summary>
        /// SmsSendErrorUnknown uses the same display text as the server-unavailable case, so a UI
        /// that shows only that text cannot tell the two apart.
        /// </summary>
        [Display(Name = "سرویس ارسال پیامک سرور با مشکل مواجه شده است. لطفا چند دقیقه دیگر مجددا تلاش نمایید.")]
        SmsSendErrorUnknown
    }
}
