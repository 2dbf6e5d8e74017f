/*
 * Holds one order's data, linking it to a user and an address by Guid keys while leaving those
 * linked objects out of JSON output.
 */
using System;
using Newtonsoft.Json;

namespace JalviVo.Models
{
    public class Order
    {
        public int Version { get; set; }

        public bool IsDeleted { get; set; }

        public bool ISV { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this, so a serialized order carries only UserId, not the nested
        /// user.
        /// </summary>
        [JsonIgnore]
        public User User { get; set; }

        public Guid UserId { get; set; }

        [JsonIgnore]
        public UserAddress UserAddress { get; set; }

        public Guid UserAddressId { get; set; }

        public int? TransferCost { get; set; }

        public int? TransferPrice { get; set; }

        public string TransferOrganization { get; set; }

        public string Description { get; set; }

        public DateTimeOffset? FinalizedByUserDateTime { get; set; }

        public DateTimeOffset? EstimatedTimeOfArrival { get; set; }

        public int OrderStatus { get; set; }

        public int PaymentStatus { get; set; }

        public int OrderNumber { get; set; }
        public virtual PaymentMethod? PaymentMethod { get; set; }

        /// <summary>
        /// Each new instance gets a fresh random Guid unless a setter or the deserializer
        /// overwrites it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}
