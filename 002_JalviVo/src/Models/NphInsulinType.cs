using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// An NPH insulin brand.
    /// </summary>
    public class NphInsulinType : RealmObject
    {
        public NphInsulinType()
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
