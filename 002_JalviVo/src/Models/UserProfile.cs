/*
 * Persists a user's health profile in Realm and carries it through JSON. The constructor gives
 * each instance a new GUID string as its primary key and clears ISV. Each linked object (gender,
 * blood type, user and three insulin types) is excluded from JSON and only its string id is sent.
 * Both the link and its id are plain properties, so code that sets one must also set the other.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    public class UserProfile : RealmObject
    {
        public UserProfile()
        {
            // The id exists as soon as the object is built, before it is added to a Realm.
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        #region Commin Part

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        #endregion Commin Part

        /// <summary>
        /// Nullable, so a profile with no known birth date still saves and serializes.
        /// </summary>
        [JsonProperty("DateOfBirth")]
        public DateTimeOffset? DateOfBirth { get; set; }
        public short Height { get; set; }

        [JsonIgnore]
        public Gender Gender { get; set; }

        public string GenderId { get; set; }

        [JsonIgnore]
        public BloodType BloodType { get; set; }
        public string BloodTypeId { get; set; }

        [JsonIgnore]
        public User User { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Non-nullable ints, so an unset meal limit reads as 0 rather than missing.
        /// </summary>
        public int MinimumBeforeMeal { get; set; }
        public int MaximumBeforeMeal { get; set; }
        public int MinimumAfterMeal { get; set; }
        public int MaximumAfterMeal { get; set; }
        public bool ShowProfileOnNextLogin { get; set; }
        /// <summary>
        /// Unlike the meal limits, the HbA1c bounds can be null when not set.
        /// </summary>
        public double? MinimumHbA1c { get; set; }
        public double? MaximumHbA1c { get; set; }

        [JsonIgnore]
        public RegularInsulinType RegularInsulinType { get; set; }
        public string RegularInsulinTypeId { get; set; }

        [JsonIgnore]
        public NphInsulinType NphInsulinType { get; set; }

        public string NphInsulinTypeId { get; set; }

        [JsonIgnore]
        public MixInsulinType MixInsulinType { get; set; }
        public string MixInsulinTypeId { get; set; }
    }
}
