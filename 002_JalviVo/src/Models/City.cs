/*
 * A plain city lookup with a Guid key and a name, not stored in Realm.
 */
using System;

namespace JalviVo.Models
{
    public class City
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
