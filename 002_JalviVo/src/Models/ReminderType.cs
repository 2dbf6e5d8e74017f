using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// What a reminder is for.
    /// </summary>
    public class ReminderType : RealmObject
    {
        public ReminderType()
        {
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public string Name { get; set; }
        public int SortOrder { get; set; }
        public bool IsDefault { get; set; }

        /// <summary>
        /// Pickers that set no display binding show this.
        /// </summary>
        public override string ToString() => Name;
    }
}
