/*
 * Stores one blood glucose reading as a Realm object that also serializes to JSON, along with its
 * target ranges, HbA1c figures and insulin doses. Serialization is opt-in, so only members marked
 * JsonProperty are written. The related objects are skipped, and each one travels by its string Id
 * property instead.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BloodGlucose : RealmObject
    {
        /// <summary>
        /// Every new instance gets a fresh GUID string as its primary key and ISV set to false;
        /// when JSON is deserialized, an Id present in the input overwrites the generated one after
        /// this constructor runs.
        /// </summary>
        public BloodGlucose()
        {
            Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        #region RealmObject

        [PrimaryKey]
        [JsonProperty]
        public string Id { get; set; }

        [JsonProperty]
        public int Version { get; set; }

        [JsonProperty]
        public bool IsDeleted { get; set; }

        [JsonProperty]
        public bool ISV { get; set; }

        #endregion

        [JsonProperty]
        public double Value { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        /// <summary>
        /// Serialized under the JSON key TestTime instead of the property name, so incoming JSON
        /// must use that key for the date to be read.
        /// </summary>
        [JsonProperty("TestTime")]
        public DateTimeOffset TestDate { get; set; }

        /// <summary>
        /// Not serialized, and it is a separate auto-property from TestStateId, so setting one
        /// never changes the other.
        /// </summary>
        [JsonIgnore]
        public TestState TestState { get; set; }

        [JsonProperty]
        public string TestStateId { get; set; }

        [JsonIgnore]
        public User User { get; set; }

        [JsonProperty]
        public string UserId { get; set; }

        /// <summary>
        /// Meal targets are whole numbers, unlike the double Value they bound.
        /// </summary>
        [JsonProperty]
        public int MinimumBeforeMeal { get; set; }

        [JsonProperty]
        public int MaximumBeforeMeal { get; set; }

        [JsonProperty]
        public int MinimumAfterMeal { get; set; }

        [JsonProperty]
        public int MaximumAfterMeal { get; set; }

        /// <summary>
        /// Nullable, so a dose that was not given stays distinct from a dose of zero.
        /// </summary>
        [JsonProperty]
        public double? RegularInsulin { get; set; }

        [JsonProperty]
        public double? NPHInsulin { get; set; }

        [JsonIgnore]
        public UserMedicalDevice UserMedicalDevice { get; set; }
        
        [JsonProperty]
        public string UserMedicalDeviceId { get; set; }

        [JsonProperty]
        public double? HbA1c { get; set; }

        [JsonProperty]
        public double? MinimumHbA1c { get; set; }

        [JsonProperty]
        public double? MaximumHbA1c { get; set; }

        [JsonProperty]
        public double? MixInsulin { get; set; }

        [JsonIgnore]
        public RegularInsulinType RegularInsulinType { get; set; }

        [JsonProperty]
        public string RegularInsulinTypeId { get; set; }

        [JsonIgnore]
        public NphInsulinType NphInsulinType { get; set; }

        [JsonProperty]
        public string NphInsulinTypeId { get; set; }

        [JsonIgnore]
        public MixInsulinType MixInsulinType { get; set; }

        [JsonProperty]
        public string MixInsulinTypeId { get; set; }
    }
}
