/*
 * A blood pressure reading kept in Realm and sent as JSON. The linked objects are skipped by the
 * serializer and travel only as their Id strings.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// A blood pressure reading: systolic and diastolic values and the heart rate.
    /// </summary>
    public class BloodPressure : RealmObject
    {
        public BloodPressure()
        {
            // Each new reading gets a fresh GUID string as primary key and starts with ISV false.
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public DateTimeOffset TestDate { get; set; }
        public int SbValue { get; set; }
        public int DbValue { get; set; }
        /// <summary>
        /// Nullable, so a reading may have no heart rate.
        /// </summary>
        public int? HeartRate { get; set; }
        public string Comments { get; set; }

        [JsonIgnore]
        public TestSituation TestSituation { get; set; }
        public string TestSituationId { get; set; }

        [JsonIgnore]
        public User User { get; set; }
        public string UserId { get; set; }

        [JsonIgnore]
        public UserMedicalDevice UserMedicalDevice { get; set; }
        public string UserMedicalDeviceId { get; set; }
    }
}
