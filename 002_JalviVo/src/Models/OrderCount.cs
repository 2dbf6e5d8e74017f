using System;

namespace JalviVo.Models
{
    /// <summary>
    /// The user's draft order, if any, and how many items its basket holds.
    /// </summary>
    public class OrderCount
    {
        public Guid? OrderId { get; set; }
        public int Count { get; set; }
    }
}
