/*
 * Ways an order can be paid, each with a Persian display name; ByPOSAtPlace is 0, the default
 * value.
 */
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public enum PaymentMethod
    {
        [Display(Name = "پرداخت توسط کارت خوان در محل")]
        ByPOSAtPlace,
        [Display(Name = "پرداخت نقدی در محل")]
        CashAtPlace,
        [Display(Name = "پرداخت اینترنتی")]
        Online
    }
}
