/*
 * Stores one migraine attack as a Realm object keyed by a string GUID made in the constructor; the
 * linked user and severity are kept as Realm references hidden from JSON, alongside id strings
 * that JSON does carry.
 */
using Newtonsoft.Json;
using Realms;
using System;
using System.ComponentModel.DataAnnotations;

namespace JalviVo.Models
{
    public class MigraineAttack : RealmObject
    {
        public MigraineAttack()
        {
            Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]        
        public string Id { get; set; }
                
        public int Version { get; set; }               
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        /// <summary>
        /// JSON names this field AttackDatetime, not AttackDate.
        /// </summary>
        [JsonProperty("AttackDatetime")]
        public DateTimeOffset AttackDate { get; set; }

        public string Description { get; set; }

        [JsonIgnore]
        public User User { get; set; }        
        public string UserId { get; set; }

        [JsonIgnore]
        public AttackSeverity AttackSeverity { get; set; }                        
        public string AttackSeverityId { get; set; }
    }
}
