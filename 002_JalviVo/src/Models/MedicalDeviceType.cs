/*
 * A device category stored in Realm, with an integer code, titles in two languages, and the same
 * Id, Version, IsDeleted and ISV fields as the other synced models.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// A kind of medical device; MedicalDeviceTypeCode holds a MedicalDeviceTypeCode value.
    /// </summary>
    public class MedicalDeviceType : RealmObject
    {
        public MedicalDeviceType()
        {
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public int MedicalDeviceTypeCode { get; set; }
        public string PersianTitle { get; set; }
        public string EnglishTitle { get; set; }
    }
}
