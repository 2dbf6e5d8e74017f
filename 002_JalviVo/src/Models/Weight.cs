/*
 * Stores one weight reading in Realm, tied by string ids to a user and a medical device. The
 * constructor gives each instance a new GUID string as its primary key and clears ISV. JSON uses
 * opt-in serialization, so only marked members are written.
 */
using Newtonsoft.Json;
using System;
using Realms;

namespace JalviVo.Models
{
    /// <summary>
    /// With OptIn, a new property is left out of JSON unless it is marked with JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Weight : RealmObject
    {

        public Weight()
        {
            this.Id = Guid.NewGuid().ToString();

            ISV = false;
        }

        [PrimaryKey]
        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public int Version { get; set; }

        [JsonProperty]
        public bool IsDeleted { get; set; }

        [JsonProperty]
        public bool ISV { get; set; }

        /// <summary>
        /// In JSON this value is named MeasuermentTime, so renaming that string breaks matching
        /// with existing payloads.
        /// </summary>
        [JsonProperty("MeasuermentTime")]
        public DateTimeOffset MeasuermentDate { get; set; }

        [JsonProperty]
        public double Value { get; set; }

        [JsonProperty]
        public string Comments { get; set; }

        [JsonIgnore]
        public User User { get; set; }

        [JsonProperty]
        public string UserId { get; set; }

        /// <summary>
        /// Only the device id goes into JSON, so the link and UserMedicalDeviceId must be kept in
        /// step.
        /// </summary>
        [JsonIgnore]
        public UserMedicalDevice UserMedicalDevice { get; set; }

        [JsonProperty]
        public string UserMedicalDeviceId { get; set; }
    }
}
