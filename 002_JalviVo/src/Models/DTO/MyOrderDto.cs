/*
 * Plain data carrier for an order summary: id, number, order and payment status, finalization
 * time, a count and an amount sent to a gateway.
 */
using System;

namespace JalviVo.Models.DTO
{
    public class MyOrderDto
    {
        public Guid Id { get; set; }

        public int OrderNumber { get; set; }
        public OrderStatus OrderStatus { get; set; }

        public DateTimeOffset FinalizedByUserDateTime { get; set; }

        public int Count { get; set; }

        public int AmountSentToGateway { get; set; }

        public PaymentStatus PaymentStatus { get; set; }
    }
}
