/*
 * Device, address and operating system type codes. Several values carry Display names, and the
 * explicit numbers fix each member's integer value so that reordering the members does not change
 * it.
 */
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public enum MedicalDeviceTypeCode
    {
        [Display(Name = "اندازه گیری قند خون")] Glucometer = 0,
        [Display(Name = "اندازه گیری فشار خون")] BloodPressure = 1,
        [Display(Name = "اندازه گیری وزن")] Weight = 2
    }

    public enum AddressType
    {
        [Display(Name = "دفتر مرکزی")] CentralOffice = 0,
        [Display(Name = "کارخانه")] Factory = 1,
        [Display(Name = "انبار")] Storehouse = 2,
        [Display(Name = "دفتر فروش")] SalesOffice = 3
    }

    public enum OperatingSystemType
    {
        Android = 0,
        iOS = 1,
    }
}
