/*
 * An article stored in Realm. Its type travels in JSON only as KnowledgeTypeId, because the
 * serializer ignores the KnowledgeType link.
 */
using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// A health article; Contents is HTML.
    /// </summary>
    public class Knowledge : RealmObject
    {
        public Knowledge()
        {
            // Each new article gets a fresh GUID string key.
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public string Title { get; set; }
        public string Contents { get; set; }

        [JsonIgnore]
        public KnowledgeType KnowledgeType { get; set; }
        public string KnowledgeTypeId { get; set; }
    }
}
