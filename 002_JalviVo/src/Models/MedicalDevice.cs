/*
 * A catalogue device kept in Realm with the Version, IsDeleted and ISV fields. Its type is linked
 * inside Realm but sent only as MedicalDeviceTypeId.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// A device model from the catalogue; Image is base64.
    /// </summary>
    public class MedicalDevice : RealmObject
    {
        public MedicalDevice()
        {
            // Each new device gets a fresh GUID string key.
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public string Mark { get; set; }
        public string Model { get; set; }
        public string Image { get; set; }
        public string Title { get; set; }
        public string Descriptions { get; set; }
        public string OEMAndFacilitiesCountryName { get; set; }
        public bool IsAvailableToOrder { get; set; }
        /// <summary>
        /// Null when no price is set.
        /// </summary>
        public int? Price { get; set; }

        [JsonIgnore]
        public MedicalDeviceType MedicalDeviceType { get; set; }
        public string MedicalDeviceTypeId { get; set; }
    }
}
