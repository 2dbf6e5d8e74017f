/*
 * Links a user to a sickness type by Guid ids. It is a plain class rather than a Realm object, and
 * its navigation properties are left out of JSON.
 */
using Newtonsoft.Json;
using System;
using Realms;

namespace JalviVo.Models
{
    public class UserSicknessType
    {
       
        public Guid Id { get; set; }

        public int Version { get; set; }

        public bool IsDeleted { get; set; }

        public bool ISV { get; set; }

        [JsonIgnore]
        public User User { get; set; }

        public Guid UserId { get; set; }

        [JsonIgnore]
        public SicknessType SicknessType { get; set; }

        public Guid SicknessTypeId { get; set; }

    }
}
