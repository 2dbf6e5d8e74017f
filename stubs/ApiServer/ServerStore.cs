// Stands in for the back-end server's database: users, sync entities, addresses, orders, tickets, pages, sent SMS and mail; in memory, seeded from seed.json.
namespace ApiServer
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public enum MedicalDeviceTypeCode { Glucometer = 0, BloodPressure = 1, Weight = 2 }

    public enum OrderStatus { Draft, New, Review, Process, Send, Received, Cancled, Returned }

    public enum PaymentStatus { Unpaid, Paid, Returned, Paying, UnsuccessfulPayment }

    public enum PaymentMethod { ByPOSAtPlace, CashAtPlace, Online }

    /// <summary>One record of a sync entity: its JSON as the app reads it, and the user it belongs to (null for shared data).</summary>
    public class SyncRow
    {
        public JObject Data { get; set; }

        public string OwnerId { get; set; }

        public int Version => (int)Data["Version"];
    }

    public class UserAddress
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public bool ISV { get; set; }
        public Guid UserId { get; set; }
        public Guid CityId { get; set; }
        public string Address { get; set; }
        public string PhoneNumber { get; set; }
        public string GEOLocation { get; set; }
        public string PostalCode { get; set; }
        public bool IsMainPostalAddress { get; set; }
    }

    public class AddressCity
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public string Name { get; set; }
    }

    public class Gateway
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public int? SortOrder { get; set; }
        public string GatewayCode { get; set; }
        public Guid? GatewaySettingId { get; set; }
        public string Image { get; set; }
    }

    public class Order
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public Guid UserId { get; set; }
        public int OrderNumber { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentMethod? PaymentMethod { get; set; }
        public Guid? UserAddressId { get; set; }
        public Guid? GatewayId { get; set; }
        public string Description { get; set; }
        public DateTimeOffset CreatedTime { get; set; }
        public DateTimeOffset? FinalizedByUserDateTime { get; set; }
        public int AmountSentToGateway { get; set; }
        /// <summary>Carried by the payment page link, which the browser opens without a bearer token.</summary>
        public string PaymentToken { get; set; }
    }

    public class OrderDetail
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public Guid OrderId { get; set; }
        public Guid MedicalDeviceId { get; set; }
        public string Title { get; set; }
        public int Quantity { get; set; }
        public int UnitPrice { get; set; }
    }

    public class Ticket
    {
        public string Id { get; set; }
        public int Version { get; set; }
        public bool IsDeleted { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string CreatedById { get; set; }
        public string UserId { get; set; }
        public DateTimeOffset CreatedTime { get; set; }
    }

    public record SentSms(string Phone, string Code, string Text, DateTimeOffset Time);

    public record SentMail(string To, string Subject, string Body, DateTimeOffset Time);

    public record DeviceAssignment(string UserId, string DeviceId, bool SyncConfiguration, string AppVersionNumber, int OperatingSystem, DateTimeOffset Time);

    public record SharedPage(string Id, string UserId, string Html, DateTimeOffset Time);

    public class ServerStore
    {
        /// <summary>Sync entities whose rows belong to one user; a user reads and writes only their own.</summary>
        public static readonly string[] UserEntities = { "User", "UserProfile", "BloodGlucose", "BloodPressure", "Weight", "MigraineAttack", "MigrainePreAttackCondition", "UserMedicalDevice" };

        /// <summary>Sync entities shared by every user (lookups and the device catalogue); the app cannot change them.</summary>
        public static readonly string[] SharedEntities = { "TestState", "TestSituation", "RegularInsulinType", "NphInsulinType", "MixInsulinType", "Gender", "BloodType", "AttackSeverity", "PreAttackCondition", "KnowledgeType", "Knowledge", "ReminderType", "MedicalDeviceType", "MedicalDevice" };

        /// <summary>The User fields the app may change, through EditUser or a User sync push; never the name or password.</summary>
        public static readonly string[] EditableUserFields = { "FirstName", "LastName", "Email", "PhoneNumber" };

        private static readonly TimeSpan PhoneCodeLifetime = TimeSpan.FromMinutes(10);

        private readonly Dictionary<string, Dictionary<string, SyncRow>> tables = new Dictionary<string, Dictionary<string, SyncRow>>();
        private readonly Dictionary<string, int> versions = new Dictionary<string, int>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> smsPasswords = new Dictionary<string, string>();
        private readonly Dictionary<string, (string Phone, string Code, DateTimeOffset Expires)> phoneCodes = new Dictionary<string, (string, string, DateTimeOffset)>();
        private readonly Dictionary<string, string> resetTokens = new Dictionary<string, string>();
        private int lastOrderNumber = 1000;

        public ServerStore()
        {
            foreach (var name in UserEntities.Concat(SharedEntities))
                tables[name] = new Dictionary<string, SyncRow>(StringComparer.Ordinal);
        }

        /// <summary>One lock for all state; every public member takes it, and handlers hold it across multi-step changes.</summary>
        public object Gate { get; } = new object();

        /// <summary>Field values a new user's profile starts with when registration leaves them empty.</summary>
        public JObject ProfileDefaults { get; private set; } = new JObject();

        public List<UserAddress> UserAddresses { get; } = new List<UserAddress>();
        public List<AddressCity> AddressCities { get; } = new List<AddressCity>();
        public List<Gateway> Gateways { get; } = new List<Gateway>();
        public List<Order> Orders { get; } = new List<Order>();
        public List<OrderDetail> OrderDetails { get; } = new List<OrderDetail>();
        public List<Ticket> Tickets { get; } = new List<Ticket>();
        public Dictionary<string, SharedPage> SharedPages { get; } = new Dictionary<string, SharedPage>();

        /// <summary>Every SMS the server "sent" (written to the console instead).</summary>
        public List<SentSms> SentSms { get; } = new List<SentSms>();

        /// <summary>Every mail the server "sent" (written to the console instead).</summary>
        public List<SentMail> SentMails { get; } = new List<SentMail>();

        public List<DeviceAssignment> DeviceAssignments { get; } = new List<DeviceAssignment>();

        public static ServerStore Load(string seedPath)
        {
            var seed = JObject.Parse(File.ReadAllText(seedPath), new JsonLoadSettings());
            var store = new ServerStore { ProfileDefaults = (JObject)seed["ProfileDefaults"] ?? new JObject() };
            foreach (JProperty table in ((JObject)seed["Sync"] ?? new JObject()).Properties())
                foreach (JObject row in table.Value)
                    store.Put(table.Name, Normalize(row), null);
            foreach (JObject user in (JArray)seed["Users"] ?? new JArray())
            {
                store.CreateUser((string)user["UserName"], Hash((string)user["Password"]), (string)user["FirstName"], (string)user["LastName"],
                    (string)user["Email"], (string)user["PhoneNumber"], (JObject)user["Profile"], (string)user["Id"]);
            }
            foreach (var city in seed["AddressCity"]?.ToObject<List<AddressCity>>() ?? new List<AddressCity>())
            {
                city.Version = store.NextVersion("AddressCity");
                store.AddressCities.Add(city);
            }
            foreach (var gateway in seed["Gateway"]?.ToObject<List<Gateway>>() ?? new List<Gateway>())
            {
                gateway.Version = store.NextVersion("Gateway");
                store.Gateways.Add(gateway);
            }
            foreach (var address in seed["UserAddress"]?.ToObject<List<UserAddress>>() ?? new List<UserAddress>())
            {
                address.Version = store.NextVersion("UserAddress");
                store.UserAddresses.Add(address);
            }
            return store;
        }

        private static JObject Normalize(JObject row)
        {
            row["Version"] = 0;
            row["IsDeleted"] ??= false;
            row["ISV"] ??= false;
            return row;
        }

        /// <summary>Upper-case hex SHA-256 of the UTF-8 password, as the app computes ClientPassword.</summary>
        public static string Hash(string password) =>
            Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));

        /// <summary>Lower-case hex of the given number of random bytes: the phone-code, SMS-password, reset and payment tokens.</summary>
        public static string RandomToken(int byteCount) =>
            Convert.ToHexString(RandomNumberGenerator.GetBytes(byteCount)).ToLowerInvariant();

        /// <summary>The next Version for an entity type: strictly increasing, never reused.</summary>
        public int NextVersion(string entity)
        {
            lock (Gate)
            {
                versions.TryGetValue(entity, out var last);
                return versions[entity] = last + 1;
            }
        }

        // ---- sync entities ----

        public bool IsEntity(string entity) => entity != null && tables.ContainsKey(entity);

        public static bool IsUserEntity(string entity) => UserEntities.Contains(entity);

        public SyncRow Find(string entity, string id)
        {
            lock (Gate)
                return id != null && tables.TryGetValue(entity, out var table) && table.TryGetValue(id, out var row) ? row : null;
        }

        /// <summary>Writes a row (insert or replace by Id) with a new Version, and returns it.</summary>
        public JObject Put(string entity, JObject data, string ownerId)
        {
            lock (Gate)
            {
                data["Version"] = NextVersion(entity);
                tables[entity][(string)data["Id"]] = new SyncRow { Data = data, OwnerId = ownerId };
                return data;
            }
        }

        /// <summary>Gives a stored row a new Version after it was changed in place.</summary>
        public void Touch(string entity, JObject data)
        {
            lock (Gate)
                data["Version"] = NextVersion(entity);
        }

        /// <summary>The rows a user may read: their own for user entities, all for shared ones.</summary>
        public List<SyncRow> Visible(string entity, string userId)
        {
            lock (Gate)
                return tables[entity].Values.Where(r => !IsUserEntity(entity) || r.OwnerId == userId).ToList();
        }

        // ---- users and sign-in ----

        public List<JObject> Users
        {
            get
            {
                lock (Gate)
                    return tables["User"].Values.Select(r => r.Data).ToList();
            }
        }

        public JObject UserById(string id) => Find("User", id)?.Data;

        public JObject FindUserByName(string userName)
        {
            lock (Gate)
                return Users.FirstOrDefault(u => !(bool)u["IsDeleted"] && string.Equals((string)u["UserName"], userName, StringComparison.OrdinalIgnoreCase));
        }

        public JObject FindUserByPhone(string phone)
        {
            lock (Gate)
                return Users.FirstOrDefault(u => !(bool)u["IsDeleted"] && (string)u["PhoneNumber"] == phone)
                    ?? FindUserByName(phone);
        }

        public JObject FindUserByEmail(string email)
        {
            lock (Gate)
                return Users.FirstOrDefault(u => !(bool)u["IsDeleted"] && string.Equals((string)u["Email"], email?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The sign-in check of oauth/token: the password's hash is the user's ClientPassword, or the password is the one SMS login gave out.</summary>
        public JObject FindUser(string userName, string password)
        {
            lock (Gate)
            {
                var user = FindUserByName(userName);
                return user != null && password != null && PasswordMatches(user, password) ? user : null;
            }
        }

        public bool PasswordMatches(JObject user, string password)
        {
            lock (Gate)
                return string.Equals((string)user["ClientPassword"], Hash(password), StringComparison.OrdinalIgnoreCase)
                    || (smsPasswords.TryGetValue((string)user["Id"], out var sms) && sms == password);
        }

        /// <summary>Sets a new password (its hash) and gives the User row a new Version.</summary>
        public void SetPassword(JObject user, string clientPasswordHash)
        {
            lock (Gate)
            {
                user["ClientPassword"] = clientPasswordHash.ToUpperInvariant();
                Touch("User", user);
            }
        }

        public string IssueToken(JObject user)
        {
            var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            lock (Gate)
                tokens[token] = (string)user["Id"];
            return token;
        }

        public JObject UserForToken(string token)
        {
            lock (Gate)
            {
                var user = token != null && tokens.TryGetValue(token, out var id) ? UserById(id) : null;
                return user != null && !(bool)user["IsDeleted"] ? user : null;
            }
        }

        /// <summary>Creates a user and its UserProfile; profile fields not given come from ProfileDefaults.</summary>
        public JObject CreateUser(string userName, string clientPassword, string firstName, string lastName, string email, string phone, JObject profile = null, string id = null)
        {
            lock (Gate)
            {
                var userId = id ?? Guid.NewGuid().ToString();
                var user = Put("User", new JObject
                {
                    ["Id"] = userId, ["Version"] = 0, ["IsDeleted"] = false, ["ISV"] = false, ["UserName"] = userName,
                    ["ClientPassword"] = clientPassword?.ToUpperInvariant(), ["FirstName"] = firstName, ["LastName"] = lastName,
                    ["Email"] = email, ["PhoneNumber"] = phone,
                }, userId);
                CreateProfile(userId, profile);
                return user;
            }
        }

        /// <summary>Creates a user's UserProfile: the given fields over ProfileDefaults over empty values and the default insulin types.</summary>
        public JObject CreateProfile(string userId, JObject fields = null)
        {
            lock (Gate)
            {
                var row = new JObject
                {
                    ["Id"] = Guid.NewGuid().ToString(), ["Version"] = 0, ["IsDeleted"] = false, ["ISV"] = false, ["DateOfBirth"] = null, ["Height"] = 0,
                    ["GenderId"] = null, ["BloodTypeId"] = null, ["UserId"] = userId, ["MinimumBeforeMeal"] = 0, ["MaximumBeforeMeal"] = 0,
                    ["MinimumAfterMeal"] = 0, ["MaximumAfterMeal"] = 0, ["ShowProfileOnNextLogin"] = false, ["MinimumHbA1c"] = null, ["MaximumHbA1c"] = null,
                    ["RegularInsulinTypeId"] = DefaultId("RegularInsulinType"), ["NphInsulinTypeId"] = DefaultId("NphInsulinType"), ["MixInsulinTypeId"] = DefaultId("MixInsulinType"),
                };
                row.Merge(ProfileDefaults);
                if (fields != null)
                    row.Merge(fields, new JsonMergeSettings { MergeNullValueHandling = MergeNullValueHandling.Ignore });
                row["UserId"] = userId;
                return Put("UserProfile", row, userId);
            }
        }

        public JObject ProfileOf(string userId)
        {
            lock (Gate)
                return Visible("UserProfile", userId).Select(r => r.Data).Where(p => !(bool)p["IsDeleted"]).OrderBy(p => (int)p["Version"]).FirstOrDefault();
        }

        /// <summary>The Id of the shared row marked IsDefault (or the first by SortOrder).</summary>
        public string DefaultId(string entity)
        {
            lock (Gate)
                return (string)tables[entity].Values.Select(r => r.Data).Where(r => !(bool)r["IsDeleted"])
                    .OrderByDescending(r => (bool?)r["IsDefault"] ?? false).ThenBy(r => (int?)r["SortOrder"] ?? 0).FirstOrDefault()?["Id"];
        }

        // ---- phone login ----

        /// <summary>Makes a 4-digit code and a token for the phone, "sends" the SMS (console and SentSms) and returns the token.</summary>
        public string StartPhoneVerification(string phone)
        {
            var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
            var token = RandomToken(16);
            var text = $"<#> کد ورود: {code}";
            lock (Gate)
            {
                phoneCodes[token] = (phone, code, DateTimeOffset.UtcNow + PhoneCodeLifetime);
                SentSms.Add(new SentSms(phone, code, text, DateTimeOffset.UtcNow));
            }
            Console.WriteLine($"SMS to {phone}: {text}");
            return token;
        }

        /// <summary>Checks a code sent for a token: 0 right (the token is used up), 1 wrong, 2 expired (valid for 10 minutes).</summary>
        public int CheckPhoneCode(string phone, string token, string code)
        {
            lock (Gate)
            {
                if (token == null || !phoneCodes.TryGetValue(token, out var sent) || sent.Phone != phone || sent.Code != code)
                    return 1;
                phoneCodes.Remove(token);
                return sent.Expires < DateTimeOffset.UtcNow ? 2 : 0;
            }
        }

        /// <summary>The password SMS login gives the user: made once, then kept, so later SMS logins return the same one.</summary>
        public string SmsPasswordFor(JObject user)
        {
            lock (Gate)
            {
                var id = (string)user["Id"];
                if (!smsPasswords.TryGetValue(id, out var password))
                    smsPasswords[id] = password = RandomToken(6);
                return password;
            }
        }

        // ---- password reset mail ----

        /// <summary>"Sends" the reset mail (console and SentMails) with a one-time link to the reset page; returns the token.</summary>
        public string StartPasswordReset(JObject user, string baseUrl)
        {
            var token = RandomToken(16);
            var link = $"{baseUrl}/security/ResetPassword?token={token}";
            var body = $"سلام {user["FirstName"]} {user["LastName"]}،\nبرای تعیین رمز عبور جدید حساب «{user["UserName"]}» این پیوند را باز کنید:\n{link}";
            lock (Gate)
            {
                resetTokens[token] = (string)user["Id"];
                SentMails.Add(new SentMail((string)user["Email"], "بازیابی رمز عبور", body, DateTimeOffset.UtcNow));
            }
            Console.WriteLine($"Mail to {user["Email"]}: بازیابی رمز عبور: {link}");
            return token;
        }

        /// <summary>Uses a reset token: sets the new password and forgets the token. False for an unknown token.</summary>
        public bool ResetPassword(string token, string newPassword)
        {
            lock (Gate)
            {
                if (token == null || !resetTokens.Remove(token, out var userId) || UserById(userId) is not JObject user)
                    return false;
                SetPassword(user, Hash(newPassword));
                return true;
            }
        }

        // ---- orders ----

        public Order DraftOrderOf(Guid userId, bool create)
        {
            lock (Gate)
            {
                var order = Orders.FirstOrDefault(o => o.UserId == userId && !o.IsDeleted && o.OrderStatus == OrderStatus.Draft);
                if (order == null && create)
                {
                    order = new Order { Id = Guid.NewGuid(), UserId = userId, OrderNumber = ++lastOrderNumber, CreatedTime = DateTimeOffset.UtcNow, Version = NextVersion("Order") };
                    Orders.Add(order);
                }
                return order;
            }
        }

        public List<OrderDetail> DetailsOf(Guid orderId)
        {
            lock (Gate)
                return OrderDetails.Where(d => d.OrderId == orderId && !d.IsDeleted).ToList();
        }

        public int AmountOf(Guid orderId) => DetailsOf(orderId).Sum(d => d.Quantity * d.UnitPrice);

        /// <summary>The amount an order shows: a draft's is what its rows come to now, a finalized one's what was sent to the gateway.</summary>
        public int OrderAmountOf(Order order)
        {
            lock (Gate)
                return order.OrderStatus == OrderStatus.Draft ? AmountOf(order.Id) : order.AmountSentToGateway;
        }

        /// <summary>How many items an order holds: the sum of its rows' quantities.</summary>
        public int ItemCountOf(Guid orderId) => DetailsOf(orderId).Sum(d => d.Quantity);

        /// <summary>Adds a device to the order (or raises the quantity of its row, at most 10); the unit price is the catalogue price now.</summary>
        public OrderDetail AddToOrder(Order order, JObject device, int quantity)
        {
            lock (Gate)
            {
                var id = Guid.Parse((string)device["Id"]);
                var detail = DetailsOf(order.Id).FirstOrDefault(d => d.MedicalDeviceId == id);
                if (detail == null)
                {
                    detail = new OrderDetail { Id = Guid.NewGuid(), OrderId = order.Id, MedicalDeviceId = id };
                    OrderDetails.Add(detail);
                }
                detail.Title = (string)device["Title"] ?? $"{device["Mark"]} {device["Model"]}";
                detail.UnitPrice = (int?)device["Price"] ?? 0;
                detail.Quantity = Math.Min(10, detail.Quantity + quantity);
                detail.Version = NextVersion("OrderDetail");
                order.Version = NextVersion("Order");
                return detail;
            }
        }

        /// <summary>The billing stand-in never takes payment itself: only a test's own call marks an order paid.</summary>
        public bool MarkPaid(Guid orderId)
        {
            lock (Gate)
            {
                var order = Orders.FirstOrDefault(o => o.Id == orderId);
                if (order == null || order.OrderStatus == OrderStatus.Draft)
                    return false;
                order.PaymentStatus = PaymentStatus.Paid;
                order.Version = NextVersion("Order");
                return true;
            }
        }
    }
}
