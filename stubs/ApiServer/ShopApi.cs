// Stands in for the back-end server's shop and its bank gateway: basket (draft order), order details, finalize, the payment page (a billing stand-in that never takes payment), re-order.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;

    public static class ShopApi
    {
        public static void Map(WebApplication app, RouteGroupBuilder authenticated, ServerStore store)
        {
            // The basket badge: the draft order and how many items it holds (sum of quantities).
            authenticated.MapGet("api/app/CurrentOrder", (HttpContext context) => Http.Json(Basket(store, Http.UserGuid(context))));

            authenticated.MapGet("api/app/OrderDetailInfo", (HttpContext context, string orderId) =>
            {
                lock (store.Gate)
                {
                    var order = OrderOf(store, context, orderId);
                    if (order == null)
                        return Http.Text("سفارش یافت نشد", 404);
                    var baseUrl = Http.BaseUrl(context.Request);
                    var details = store.DetailsOf(order.Id).Select(d => new
                    {
                        OrderDetailId = d.Id, d.Title, ImageUrl = $"{baseUrl}/api/app/MedicalDevicePicture?MedicalDeviceId={d.MedicalDeviceId}",
                        d.Quantity, d.UnitPrice, DetailTotalPrice = d.Quantity * d.UnitPrice,
                    }).ToList();
                    return Http.Json(new
                    {
                        Details = details, order.OrderNumber, OrderStatus = (int)order.OrderStatus,
                        Amount = store.OrderAmountOf(order),
                        PaymentMethod = (int?)order.PaymentMethod, PaymentStatus = (int)order.PaymentStatus, order.Description, Address = AddressText(store, order.UserAddressId),
                    });
                }
            });

            // Add to basket (ProductDetailsPage): {MedicalDeviceId, Quantity}; the draft order is made on demand.
            authenticated.MapPost("api/app/PlaceOrder", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var quantity = (int?)Http.Get(body, "Quantity") ?? 1;
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                {
                    var device = store.Find("MedicalDevice", Http.Guid(body, "MedicalDeviceId")?.ToString())?.Data;
                    if (!IsOrderable(device))
                        return Http.Text("این کالا قابل سفارش نیست");
                    if (quantity < 1 || quantity > 10)
                        return Http.Text("تعداد باید بین ۱ تا ۱۰ باشد");
                    store.AddToOrder(store.DraftOrderOf(userId, true), device, quantity);
                    return Http.Json(Basket(store, userId));
                }
            });

            // A basket row: {OrderDetailId, Quantity} or {OrderDetailId, IsDeleted:"true"}, read leniently.
            authenticated.MapMethods("odata/OrderDetail({key})", new[] { "PATCH", "PUT" }, async (HttpContext context, string key) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                {
                    var detail = Guid.TryParse(key, out var id) ? store.OrderDetails.FirstOrDefault(d => d.Id == id && !d.IsDeleted) : null;
                    var order = detail == null ? null : store.Orders.FirstOrDefault(o => o.Id == detail.OrderId && o.UserId == userId);
                    if (order == null)
                        return Http.Text("ردیف سفارش یافت نشد", 404);
                    if (order.OrderStatus != OrderStatus.Draft)
                        return Http.Text("فقط سفارش نهایی نشده قابل ویرایش است");
                    var quantity = (int?)Http.Get(body, "Quantity") ?? detail.Quantity;
                    if (quantity < 1 || quantity > 10)
                        return Http.Text("تعداد باید بین ۱ تا ۱۰ باشد");
                    detail.Quantity = quantity;
                    detail.IsDeleted = Http.Get(body, "IsDeleted")?.ToObject<bool>() ?? false;
                    detail.Version = store.NextVersion("OrderDetail");
                    order.Version = store.NextVersion("Order");
                    return Results.NoContent();
                }
            });

            // Finalize the draft: {orderId, addressId, paymentName, description, gatewayId}. Online (a gatewayId) answers the payment page URL as a JSON string; pay on delivery answers "".
            authenticated.MapPost("api/app/FinalizeOrder", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                {
                    var order = OrderOf(store, context, Http.Str(body, "orderId"));
                    if (order == null)
                        return Http.Text("سفارش یافت نشد", 404);
                    if (order.OrderStatus != OrderStatus.Draft)
                        return Http.Json(PaymentUrl(context, order));
                    if (store.DetailsOf(order.Id).Count == 0)
                        return Http.Text("سبد خرید خالی است");
                    var addressId = Http.Guid(body, "addressId");
                    if (!store.UserAddresses.Any(a => a.Id == addressId && a.UserId == userId && !a.IsDeleted))
                        return Http.Text("آدرس انتخاب شده معتبر نیست");
                    var gatewayId = Http.Guid(body, "gatewayId");
                    if (gatewayId != null && !store.Gateways.Any(g => g.Id == gatewayId && g.IsActive && !g.IsDeleted))
                        return Http.Text("درگاه پرداخت انتخاب شده معتبر نیست");
                    var method = (int?)Http.Get(body, "paymentName");
                    order.UserAddressId = addressId;
                    order.Description = Http.Str(body, "description");
                    order.GatewayId = gatewayId;
                    order.PaymentMethod = gatewayId != null ? PaymentMethod.Online : method == (int)PaymentMethod.ByPOSAtPlace ? PaymentMethod.ByPOSAtPlace : PaymentMethod.CashAtPlace;
                    order.PaymentStatus = gatewayId != null ? PaymentStatus.Paying : PaymentStatus.Unpaid;
                    order.PaymentToken = gatewayId != null ? ServerStore.RandomToken(16) : null;
                    order.AmountSentToGateway = store.AmountOf(order.Id);
                    order.FinalizedByUserDateTime = DateTimeOffset.UtcNow;
                    order.OrderStatus = OrderStatus.New;
                    order.Version = store.NextVersion("Order");
                    return Http.Json(PaymentUrl(context, order));
                }
            });

            // The bank page stand-in, opened in a browser without a bearer token. It takes no payment: an order not already paid
            // (by a test's store.MarkPaid) is recorded as an unsuccessful payment, and the browser goes back to the app.
            app.MapGet("payment/{orderId}", (Guid orderId, string token) =>
            {
                lock (store.Gate)
                {
                    var order = store.Orders.FirstOrDefault(o => o.Id == orderId && o.PaymentToken != null && o.PaymentToken == token);
                    if (order == null)
                        return Http.Text("پیوند پرداخت نامعتبر است", 404);
                    var paid = order.PaymentStatus == PaymentStatus.Paid;
                    if (!paid && order.PaymentStatus != PaymentStatus.UnsuccessfulPayment)
                    {
                        order.PaymentStatus = PaymentStatus.UnsuccessfulPayment;
                        order.Version = store.NextVersion("Order");
                    }
                    return Results.Redirect($"ralronex://payment?OrderId={order.Id}&IsSuccessful={(paid ? "true" : "false")}");
                }
            });

            // Re-order: the order's rows go into the draft (made on demand), at today's prices; devices no longer sold are left out.
            authenticated.MapPost("api/app/DuplicateOrder", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                lock (store.Gate)
                {
                    var order = OrderOf(store, context, Http.Str(body, "OrderId"));
                    if (order == null)
                        return Http.Text("سفارش یافت نشد", 404);
                    var draft = store.DraftOrderOf(order.UserId, true);
                    if (draft != order)
                        foreach (var detail in store.DetailsOf(order.Id))
                            if (store.Find("MedicalDevice", detail.MedicalDeviceId.ToString())?.Data is JObject device && IsOrderable(device))
                                store.AddToOrder(draft, device, detail.Quantity);
                    return Http.Json(Basket(store, Http.UserGuid(context)));
                }
            });
        }

        private static object Basket(ServerStore store, Guid userId)
        {
            lock (store.Gate)
            {
                var draft = store.DraftOrderOf(userId, false);
                return new { OrderId = draft?.Id, Count = draft == null ? 0 : store.ItemCountOf(draft.Id) };
            }
        }

        /// <summary>A catalogue device the shop sells: there, not deleted, available to order, with a whole-number price.</summary>
        private static bool IsOrderable(JObject device) =>
            device != null && !(bool)device["IsDeleted"] && ((bool?)device["IsAvailableToOrder"] ?? false) && device["Price"]?.Type == JTokenType.Integer;

        private static Order OrderOf(ServerStore store, HttpContext context, string orderId)
        {
            var userId = Http.UserGuid(context);
            return Guid.TryParse(orderId, out var id) ? store.Orders.FirstOrDefault(o => o.Id == id && !o.IsDeleted && o.UserId == userId) : null;
        }

        private static string PaymentUrl(HttpContext context, Order order) =>
            order.PaymentMethod == PaymentMethod.Online && order.PaymentStatus != PaymentStatus.Paid
                ? $"{Http.BaseUrl(context.Request)}/payment/{order.Id}?token={order.PaymentToken}" : "";

        private static string AddressText(ServerStore store, Guid? addressId)
        {
            var address = store.UserAddresses.FirstOrDefault(a => a.Id == addressId);
            if (address == null)
                return null;
            var city = store.AddressCities.FirstOrDefault(c => c.Id == address.CityId)?.Name;
            return string.Join("، ", new[] { city, address.Address, address.PostalCode == null ? null : $"کد پستی {address.PostalCode}", address.PhoneNumber == null ? null : $"تلفن {address.PhoneNumber}" }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        }
    }
}
