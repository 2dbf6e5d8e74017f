using System.Collections.Generic;

namespace JalviVo.Models
{
    /// <summary>
    /// An order with its rows, as the order detail endpoint returns it.
    /// </summary>
    public class OrderDetailInfoData
    {
        public List<OrderDetailInfoRowData> Details { get; set; }
        public int OrderNumber { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public int Amount { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
    }
}
