/*
 * Plain data holder pairing user and medical device ids with the device's display image and title.
 */
namespace JalviVo.ViewModels
{
    public class UserMedicalDeviceViewModel
    {
        public string UserMedicalDeviceId { get; set; }
        public string DeviceImage { get; set; }
        public string DeviceTitle { get; set; }
        public string MedicalDeviceId { get; set; }
    }
}
