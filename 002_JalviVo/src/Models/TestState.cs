using Newtonsoft.Json;
using Realms;
using System;

namespace JalviVo.Models
{
    /// <summary>
    /// When a glucose test was taken: Code is 101 to 701 for the times of day and 801 for HbA1c.
    /// </summary>
    public class TestState : RealmObject
    {
        public TestState()
        {
            this.Id = Guid.NewGuid().ToString();
            ISV = false;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }

        public string Code { get; set; }
        public string Name { get; set; }
        public int SortOrder { get; set; }
    }
}
