/*
 * Links one migraine attack to one pre-attack condition as a Realm object with its own GUID key;
 * as in the attack model, JSON skips the linked objects and carries only their id strings.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    public class MigrainePreAttackCondition: RealmObject
    {
        public MigrainePreAttackCondition()
        {
            Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]        
        public string Id { get; set; }
                
        public int Version { get; set; }               
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        [JsonIgnore]
        public MigraineAttack MigraineAttack { get; set; }                        
        public string MigraineAttackId { get; set; }

        [JsonIgnore]
        public PreAttackCondition PreAttackCondition { get; set; }        
        public string PreAttackConditionId { get; set; }
    }
}
