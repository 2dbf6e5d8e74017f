/*
 * Flat data carrier joining a user's medical device record with fields of its device, device type
 * and user, plus two computed members that Json.NET skips.
 */
using JalviVo.Helpers;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;

namespace JalviVo.Models.DTO
{
    public class UserMedicalDeviceShowDto
    {
        public Guid Id { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Computed inverse of IsActive; ignored by Json.NET, so it is neither written nor read.
        /// </summary>
        [JsonIgnore]
        public bool IsNotActive => !IsActive;

        public string Mark { get; set; }

        public string Model { get; set; }

        #region MedicalDevice

        public Guid MedicalDeviceId { get; set; }

        #endregion MedicalDevice

        #region User

        public Guid UserId { get; set; }

        public string FullName { get; set; }

        #endregion User

        #region MedicalDeviceType

        public Guid MedicalDeviceTypeId { get; set; }

        public string ECRICode { get; set; }

        public string EnglishTitle { get; set; }

        public MedicalDeviceTypeCode? MedicalDeviceTypeCode { get; set; }

        public string MedicalEquipmentCode { get; set; }

        public string PersianTitle { get; set; }

        public string MedicalDeviceTypeCodeName { get; set; }

        #endregion MedicalDeviceType

        #region MedicalDevice

        public string MedicalDeviceTitle { get; set; }

        public string MedicalDeviceDescriptions { get; set; }

        /// <summary>
        /// Makes a query URL like ".../api/app/MedicalDevicePicture?MedicalDeviceId=&lt;guid&gt;"
        /// and relies on the implicit string-to-ImageSource conversion, which gives a Uri source
        /// for an absolute non-file URI. A new ImageSource is created on every read.
        /// </summary>
        [JsonIgnore]
        public ImageSource DeviceImage => $"{AppConstants.MedicalDevicePictureUri}?{nameof(MedicalDeviceId)}={MedicalDeviceId}";

        #endregion MedicalDevice
    }
}
