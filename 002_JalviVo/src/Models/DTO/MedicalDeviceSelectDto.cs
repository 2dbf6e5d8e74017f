/*
 * Flat view of one medical device for selection, pairing its mark, model and descriptive text with
 * its device type's id, Persian title and code.
 */
using System;

namespace JalviVo.Models.DTO
{
    public class MedicalDeviceSelectDto
    {
        public Guid Id { get; set; }
        public string Mark { get; set; }
        public string Model { get; set; }
        public string MarkModel { get; set; }
        public Guid MedicalDeviceTypeId { get; set; }
        public string MedicalDeviceTypePersianTitle { get; set; }
        /// <summary>
        /// Nullable, so this may be null where the device's type has no code.
        /// </summary>
        public MedicalDeviceTypeCode? MedicalDeviceTypeCode { get; set; }
        public string MedicalDeviceTypeCodeName { get; set; }
        public string Title { get; set; }
        public string Descriptions { get; set; }
    }
}
