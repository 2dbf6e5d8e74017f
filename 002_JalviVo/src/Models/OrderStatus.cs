/*
 * Order lifecycle states, each given a Persian display name through the Display attribute from
 * DataAnnotations.
 */
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public enum OrderStatus
    {
        /// <summary>
        /// Draft has value 0, so an OrderStatus that is default-initialized reads as Draft.
        /// </summary>
        [Display(Name = "پیش نویس")]
        Draft,
        [Display(Name = "جدید")]
        New,
        [Display(Name = "در حال بررسی")]
        Review,
        [Display(Name = "در حال پردازش")]
        Process,
        [Display(Name = "ارسال شده")]
        Send,
        [Display(Name = "دریافت شده")]
        Received,
        [Display(Name = "کنسل شده")]
        Cancled,
        [Display(Name = "مرجوع شده")]
        Returned
    }
}
