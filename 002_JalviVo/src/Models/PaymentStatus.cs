/*
 * Payment states, each carrying a Persian display name for the UI.
 */
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public enum PaymentStatus
    {
        /// <summary>
        /// Unpaid is 0, so it is the value of any PaymentStatus left unset.
        /// </summary>
        [Display(Name = "پرداخت نشده")]
        Unpaid,
        [Display(Name = "پرداخت شده")]
        Paid,
        [Display(Name = "عودت داده شده")]
        Returned,
        [Display(Name = "در حال پرداخت")]
        Paying,
        [Display(Name = "پرداخت ناموفق")]
        UnsuccessfulPayment
    }
}
