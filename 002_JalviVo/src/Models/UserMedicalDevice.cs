using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// A device the user owns; only active ones are offered when a reading is recorded.
    /// </summary>
    public class UserMedicalDevice : RealmObject
    {
        public UserMedicalDevice()
        {
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public bool IsActive { get; set; }
        public string CreatedById { get; set; }

        [JsonIgnore]
        public User User { get; set; }
        public string UserId { get; set; }

        [JsonIgnore]
        public MedicalDevice MedicalDevice { get; set; }
        public string MedicalDeviceId { get; set; }
    }
}
