// Stands in for the back-end server's OData service (odata/...): User, UserAddress, AddressCity, MedicalDeviceSelectDto, UserMedicalDevice, UserMedicalDeviceShowDto, Gateway, MyOrderDto.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.OData;
    using Microsoft.AspNetCore.OData.Extensions;
    using Microsoft.AspNetCore.OData.Query;
    using Microsoft.AspNetCore.OData.Query.Expressions;
    using Microsoft.AspNetCore.OData.Query.Wrapper;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.OData;
    using Microsoft.OData.Edm;
    using Microsoft.OData.ModelBuilder;
    using Microsoft.OData.UriParser;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public class User
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }
        public string UserName { get; set; }
        public string ClientPassword { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class MedicalDeviceSelectDto
    {
        public Guid Id { get; set; }
        public string Mark { get; set; }
        public string Model { get; set; }
        public string MarkModel { get; set; }
        public Guid MedicalDeviceTypeId { get; set; }
        public string MedicalDeviceTypePersianTitle { get; set; }
        public MedicalDeviceTypeCode? MedicalDeviceTypeCode { get; set; }
        public string MedicalDeviceTypeCodeName { get; set; }
        public string Title { get; set; }
        public string Descriptions { get; set; }
    }

    public class UserMedicalDeviceShowDto
    {
        public Guid Id { get; set; }
        public bool IsActive { get; set; }
        public string Mark { get; set; }
        public string Model { get; set; }
        public Guid MedicalDeviceId { get; set; }
        public Guid UserId { get; set; }
        public string FullName { get; set; }
        public Guid MedicalDeviceTypeId { get; set; }
        public string ECRICode { get; set; }
        public string EnglishTitle { get; set; }
        public MedicalDeviceTypeCode? MedicalDeviceTypeCode { get; set; }
        public string MedicalEquipmentCode { get; set; }
        public string PersianTitle { get; set; }
        public string MedicalDeviceTypeCodeName { get; set; }
        public string MedicalDeviceTitle { get; set; }
        public string MedicalDeviceDescriptions { get; set; }
    }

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

    /// <summary>String eq/ne ignore case, as the real server's database collation did (the app looks users up by the name as typed).</summary>
    public class CaseInsensitiveFilterBinder : FilterBinder
    {
        public override Expression BindBinaryOperatorNode(BinaryOperatorNode node, QueryBinderContext context)
        {
            if ((node.OperatorKind == BinaryOperatorKind.Equal || node.OperatorKind == BinaryOperatorKind.NotEqual)
                && node.Left.TypeReference?.IsString() == true && node.Right.TypeReference?.IsString() == true)
            {
                Expression equal = Expression.Call(typeof(string).GetMethod(nameof(string.Equals), new[] { typeof(string), typeof(string), typeof(StringComparison) }),
                    AsString(Bind(node.Left, context)), AsString(Bind(node.Right, context)), Expression.Constant(StringComparison.OrdinalIgnoreCase));
                return node.OperatorKind == BinaryOperatorKind.Equal ? equal : Expression.Not(equal);
            }
            return base.BindBinaryOperatorNode(node, context);
        }

        private static Expression AsString(Expression e) => e.Type == typeof(string) ? e : Expression.Convert(e, typeof(string));
    }

    public static class ODataApi
    {
        public static readonly Dictionary<MedicalDeviceTypeCode, string> DeviceTypeNames = new Dictionary<MedicalDeviceTypeCode, string>
        {
            [MedicalDeviceTypeCode.Glucometer] = "اندازه گیری قند خون",
            [MedicalDeviceTypeCode.BloodPressure] = "اندازه گیری فشار خون",
            [MedicalDeviceTypeCode.Weight] = "اندازه گیری وزن",
        };

        /// <summary>The EDM model; the enums sit in the namespaces the app's $filter literals name.</summary>
        public static readonly IEdmModel Model = BuildModel();

        /// <summary>The query services the options use: OData's defaults with the case-insensitive filter binder.</summary>
        private static readonly IServiceProvider QueryServices = new ODataOptions()
            .AddRouteComponents("odata", Model, services => services.AddSingleton<IFilterBinder, CaseInsensitiveFilterBinder>()).GetRouteServices("odata");

        private static IEdmModel BuildModel()
        {
            var builder = new ODataConventionModelBuilder { Namespace = "Ralronex.Domain.Entities" };
            builder.EntitySet<User>("User");
            builder.EntitySet<UserAddress>("UserAddress");
            builder.EntitySet<AddressCity>("AddressCity");
            builder.EntitySet<MedicalDeviceSelectDto>("MedicalDeviceSelectDto");
            builder.EntitySet<UserMedicalDeviceShowDto>("UserMedicalDeviceShowDto");
            builder.EntitySet<Gateway>("Gateway");
            builder.EntitySet<MyOrderDto>("MyOrderDto");
            builder.EntitySet<OrderDetail>("OrderDetail");
            builder.EntitySet<Ticket>("Ticket");
            builder.EnumType<MedicalDeviceTypeCode>().Namespace = "Ralronex.Domain.Enums";
            builder.EnumType<OrderStatus>().Namespace = "Papyrus.Domain.Enums";
            builder.EnumType<PaymentStatus>().Namespace = "Papyrus.Domain.Enums";
            builder.EnumType<PaymentMethod>().Namespace = "Papyrus.Domain.Enums";
            return builder.GetEdmModel();
        }

        public static void Map(RouteGroupBuilder authenticated, ServerStore store)
        {
            // The signed-in user's own row (the app looks itself up by name right after sign-in).
            authenticated.MapGet("odata/User", (HttpContext context) =>
                Query(context, "User", new[] { Http.User(context).ToObject<User>() }));

            authenticated.MapGet("odata/UserAddress", (HttpContext context) =>
            {
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                    return Query(context, "UserAddress", store.UserAddresses.Where(a => a.UserId == userId).ToList());
            });

            authenticated.MapPost("odata/UserAddress", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                {
                    var id = Http.Guid(body, "Id") ?? Guid.NewGuid();
                    var address = store.UserAddresses.FirstOrDefault(a => a.Id == id);
                    if (address != null && address.UserId != userId)
                        return Http.Text("این آدرس متعلق به کاربر دیگری است", 403);
                    address ??= new UserAddress { Id = id, UserId = userId };
                    return SaveAddress(store, address, body) ?? Entity(context, "UserAddress", address, 201);
                }
            });

            authenticated.MapMethods("odata/UserAddress({key})", new[] { "PATCH", "PUT" }, async (HttpContext context, string key) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                {
                    var address = Guid.TryParse(key, out var id) ? store.UserAddresses.FirstOrDefault(a => a.Id == id && a.UserId == userId) : null;
                    return address == null ? Http.Text("آدرس یافت نشد", 404) : SaveAddress(store, address, body) ?? Results.NoContent();
                }
            });

            authenticated.MapGet("odata/AddressCity", (HttpContext context) =>
            {
                lock (store.Gate)
                    return Query(context, "AddressCity", store.AddressCities.Where(c => !c.IsDeleted).ToList());
            });

            authenticated.MapGet("odata/Gateway", (HttpContext context) =>
            {
                lock (store.Gate)
                    return Query(context, "Gateway", store.Gateways.Where(g => g.IsActive && !g.IsDeleted).OrderBy(g => g.SortOrder ?? int.MaxValue).ToList());
            });

            authenticated.MapGet("odata/MedicalDeviceSelectDto", (HttpContext context) =>
                Query(context, "MedicalDeviceSelectDto", store.Visible("MedicalDevice", null).Select(r => r.Data).Where(d => !(bool)d["IsDeleted"]).Select(d =>
                {
                    var (type, code, codeName) = DeviceTypeOf(store, d);
                    return new MedicalDeviceSelectDto
                    {
                        Id = Guid.Parse((string)d["Id"]), Mark = (string)d["Mark"], Model = (string)d["Model"], MarkModel = $"{d["Mark"]} {d["Model"]}".Trim(),
                        MedicalDeviceTypeId = Guid.TryParse((string)d["MedicalDeviceTypeId"], out var typeId) ? typeId : Guid.Empty,
                        MedicalDeviceTypePersianTitle = (string)type?["PersianTitle"], MedicalDeviceTypeCode = code,
                        MedicalDeviceTypeCodeName = codeName, Title = (string)d["Title"], Descriptions = (string)d["Descriptions"],
                    };
                }).ToList()));

            authenticated.MapGet("odata/UserMedicalDeviceShowDto", (HttpContext context) =>
            {
                var user = Http.User(context);
                var fullName = $"{user["FirstName"]} {user["LastName"]}".Trim();
                return Query(context, "UserMedicalDeviceShowDto", store.Visible("UserMedicalDevice", (string)user["Id"]).Select(r => r.Data).Where(u => !(bool)u["IsDeleted"]).Select(u =>
                {
                    var device = store.Find("MedicalDevice", (string)u["MedicalDeviceId"])?.Data;
                    var (type, code, codeName) = DeviceTypeOf(store, device);
                    return new UserMedicalDeviceShowDto
                    {
                        Id = Guid.Parse((string)u["Id"]), IsActive = (bool?)u["IsActive"] ?? false, Mark = (string)device?["Mark"], Model = (string)device?["Model"],
                        MedicalDeviceId = Guid.TryParse((string)u["MedicalDeviceId"], out var deviceId) ? deviceId : Guid.Empty, UserId = Guid.Parse((string)user["Id"]),
                        FullName = fullName, MedicalDeviceTypeId = Guid.TryParse((string)type?["Id"], out var typeId) ? typeId : Guid.Empty,
                        ECRICode = (string)type?["ECRICode"], EnglishTitle = (string)type?["EnglishTitle"], MedicalDeviceTypeCode = code,
                        MedicalEquipmentCode = (string)type?["MedicalEquipmentCode"], PersianTitle = (string)type?["PersianTitle"],
                        MedicalDeviceTypeCodeName = codeName,
                        MedicalDeviceTitle = (string)device?["Title"], MedicalDeviceDescriptions = (string)device?["Descriptions"],
                    };
                }).ToList());
            });

            // Adding a device the user owns: a UserMedicalDevice sync row, so the next sync brings it to the app.
            authenticated.MapPost("odata/UserMedicalDevice", async (HttpContext context) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                var userId = Http.UserId(context);
                lock (store.Gate)
                {
                    var id = Http.Guid(body, "Id") != null ? Http.Str(body, "Id") : Guid.NewGuid().ToString();
                    var deviceId = Http.Guid(body, "MedicalDeviceId")?.ToString();
                    var device = store.Find("MedicalDevice", deviceId)?.Data;
                    var existing = store.Find("UserMedicalDevice", id);
                    if (device == null || (bool)device["IsDeleted"])
                        return Http.Text("دستگاه انتخاب شده معتبر نیست");
                    if (existing != null && existing.OwnerId != userId)
                        return Http.Text("این دستگاه متعلق به کاربر دیگری است", 403);
                    if (existing == null && store.Visible("UserMedicalDevice", userId).Any(r => !(bool)r.Data["IsDeleted"] && (string)r.Data["MedicalDeviceId"] == deviceId))
                        return Http.Text("این دستگاه قبلا به دستگاه های شما اضافه شده است");
                    var row = store.Put("UserMedicalDevice", new JObject
                    {
                        ["Id"] = id, ["Version"] = 0, ["IsDeleted"] = false, ["ISV"] = false, ["IsActive"] = (bool?)Http.Get(body, "IsActive") ?? true,
                        ["CreatedById"] = existing?.Data["CreatedById"] ?? userId, ["UserId"] = userId, ["MedicalDeviceId"] = deviceId,
                    }, userId);
                    return Entity(context, "UserMedicalDevice", row, 201);
                }
            });

            authenticated.MapMethods("odata/UserMedicalDevice({key})", new[] { "PATCH", "PUT" }, async (HttpContext context, string key) =>
            {
                var body = await Http.ReadObjectAsync(context.Request);
                lock (store.Gate)
                {
                    var row = Guid.TryParse(key, out var id) ? store.Find("UserMedicalDevice", id.ToString()) : null;
                    if (row == null || row.OwnerId != Http.UserId(context))
                        return Http.Text("دستگاه یافت نشد", 404);
                    foreach (var name in new[] { "IsActive", "IsDeleted" })
                        if (Http.Get(body, name) is JToken value)
                            row.Data[name] = value.ToObject<bool>();
                    store.Touch("UserMedicalDevice", row.Data);
                    return Results.NoContent();
                }
            });

            authenticated.MapGet("odata/MyOrderDto", (HttpContext context) =>
            {
                var userId = Http.UserGuid(context);
                lock (store.Gate)
                    return Query(context, "MyOrderDto", store.Orders.Where(o => o.UserId == userId && !o.IsDeleted).Select(o => new MyOrderDto
                    {
                        Id = o.Id, OrderNumber = o.OrderNumber, OrderStatus = o.OrderStatus, FinalizedByUserDateTime = o.FinalizedByUserDateTime ?? o.CreatedTime,
                        Count = store.ItemCountOf(o.Id), PaymentStatus = o.PaymentStatus, AmountSentToGateway = store.OrderAmountOf(o),
                    }).ToList());
            });
        }

        /// <summary>A device's MedicalDeviceType row (null when the device or its type is missing), the type's code and the code's Persian name.</summary>
        private static (JObject Type, MedicalDeviceTypeCode? Code, string CodeName) DeviceTypeOf(ServerStore store, JObject device)
        {
            var type = store.Find("MedicalDeviceType", (string)device?["MedicalDeviceTypeId"])?.Data;
            var code = (MedicalDeviceTypeCode?)(int?)type?["MedicalDeviceTypeCode"];
            return (type, code, code.HasValue ? DeviceTypeNames.GetValueOrDefault(code.Value) : null);
        }

        /// <summary>Checks and applies the members an address body has (adding a new address to the store); null when saved, else the error to answer.</summary>
        private static IResult SaveAddress(ServerStore store, UserAddress address, JObject body)
        {
            var fields = new[] { "CityId", "Address", "PhoneNumber", "GEOLocation", "PostalCode", "IsMainPostalAddress", "IsDeleted" };
            var changed = JObject.FromObject(address).ToObject<UserAddress>();
            Http.Patch(changed, body, fields);
            if (!changed.IsDeleted && !store.AddressCities.Any(c => c.Id == changed.CityId && !c.IsDeleted))
                return Http.Text("شهر انتخاب شده معتبر نیست");
            if (!changed.IsDeleted && string.IsNullOrWhiteSpace(changed.Address))
                return Http.Text("آدرس نمی تواند خالی باشد");
            Http.Patch(address, body, fields);
            if (!store.UserAddresses.Contains(address))
                store.UserAddresses.Add(address);
            // One main address per user: the newest choice wins.
            if (address.IsMainPostalAddress && !address.IsDeleted)
                foreach (var other in store.UserAddresses.Where(a => a.UserId == address.UserId && a != address && a.IsMainPostalAddress))
                {
                    other.IsMainPostalAddress = false;
                    other.Version = store.NextVersion("UserAddress");
                }
            address.Version = store.NextVersion("UserAddress");
            return null;
        }

        /// <summary>Applies the request's $filter/$orderby/$select/$top/$skip to the rows and answers the OData envelope.</summary>
        public static IResult Query<T>(HttpContext context, string set, IEnumerable<T> rows)
        {
            object[] values;
            try
            {
                context.ODataFeature().Services = QueryServices;
                var path = new ODataPath(new EntitySetSegment(Model.EntityContainer.FindEntitySet(set)));
                var options = new ODataQueryOptions<T>(new ODataQueryContext(Model, typeof(T), path), context.Request);
                values = options.ApplyTo(rows.AsQueryable(), new ODataQuerySettings { HandleNullPropagation = HandleNullPropagationOption.True }).Cast<object>()
                    .AsEnumerable().Select(v => v is ISelectExpandWrapper wrapper ? wrapper.ToDictionary() : v).ToArray();
            }
            catch (ODataException e)
            {
                return Http.Text("پرس و جوی نامعتبر: " + e.Message);
            }
            var select = context.Request.Query["$select"].ToString();
            // A request with $count=true gets no "@odata.count" member here, because the envelope
            // is built only from the context URL and the rows. An OData service following the
            // standard would add the total number of matching rows to the response.
            var envelope = new JObject { ["@odata.context"] = $"{Http.BaseUrl(context.Request)}/odata/$metadata#{set}{(select.Length > 0 ? $"({select})" : "")}" };
            envelope["value"] = JArray.FromObject(values);
            return Http.Json(envelope);
        }

        /// <summary>One entity in the OData response form (for POST answers).</summary>
        public static IResult Entity(HttpContext context, string set, object entity, int status = 200)
        {
            var json = JObject.FromObject(entity);
            json.AddFirst(new JProperty("@odata.context", $"{Http.BaseUrl(context.Request)}/odata/$metadata#{set}/$entity"));
            return Http.Json(json, status);
        }
    }
}
