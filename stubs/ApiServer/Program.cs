// Stands in for the app's back-end server (token endpoint, web API, sync service, OData service), which can't be had here.
// State is in memory, filled at start from seed.json beside it. Bind it to loopback with --urls.
namespace ApiServer
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 64 * 1024 * 1024);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton(ServerStore.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var app = builder.Build();
            var store = app.Services.GetRequiredService<ServerStore>();

            // Malformed bodies answer 400 with a short text, as the app shows error bodies as they are.
            app.Use(async (context, next) =>
            {
                try
                {
                    await next(context);
                }
                catch (Exception e) when ((e is JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException) && !context.Response.HasStarted)
                {
                    context.Response.Clear();
                    await Http.Text("درخواست نامعتبر است: " + e.Message).ExecuteAsync(context);
                }
            });

            var authenticated = app.MapGroup("").AddEndpointFilter(async (context, next) =>
            {
                var header = context.HttpContext.Request.Headers.Authorization.ToString();
                var user = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserForToken(header.Substring(7).Trim()) : null;
                if (user == null)
                    return Http.Text("ابتدا وارد شوید", 401);
                context.HttpContext.Items["User"] = user;
                return await next(context);
            });

            AccountApi.Map(app, authenticated, store);
            SyncApi.Map(authenticated, store);
            ODataApi.Map(authenticated, store);
            ShopApi.Map(app, authenticated, store);
            ContentApi.Map(app, authenticated, store);
            return app;
        }
    }

    /// <summary>Small helpers the endpoint files share: Newtonsoft bodies in and out, plain-text errors, the caller.</summary>
    public static class Http
    {
        /// <summary>Reads the body as JSON. Offset-less dates are taken as UTC (the app strips "+00:00"), and all dates are kept in UTC;
        /// with parseDates false they stay the strings that were sent.</summary>
        public static async Task<JToken> ReadJsonAsync(HttpRequest request, bool parseDates = true)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(text))
                return null;
            using var json = new JsonTextReader(new StringReader(text)) { DateParseHandling = parseDates ? DateParseHandling.DateTime : DateParseHandling.None, DateTimeZoneHandling = DateTimeZoneHandling.Utc };
            return JToken.Load(json);
        }

        public static async Task<JObject> ReadObjectAsync(HttpRequest request, bool parseDates = true) => await ReadJsonAsync(request, parseDates) as JObject ?? new JObject();

        public static IResult Json(object value, int status = 200) =>
            Results.Text(JsonConvert.SerializeObject(value), "application/json; charset=utf-8", statusCode: status);

        public static IResult Text(string message, int status = 400) => Results.Text(message, "text/plain; charset=utf-8", statusCode: status);

        /// <summary>The signed-in user of an endpoint in the authenticated group.</summary>
        public static JObject User(HttpContext context) => (JObject)context.Items["User"];

        public static string UserId(HttpContext context) => (string)User(context)["Id"];

        public static Guid UserGuid(HttpContext context) => System.Guid.Parse(UserId(context));

        public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

        /// <summary>A member of a JSON object by name, ignoring case (the app's bodies mix PascalCase and camelCase).</summary>
        public static JToken Get(JObject body, params string[] names) =>
            names.Select(n => body?.GetValue(n, StringComparison.OrdinalIgnoreCase)).FirstOrDefault(t => t != null && t.Type != JTokenType.Null);

        public static string Str(JObject body, params string[] names) => Get(body, names)?.ToString();

        public static Guid? Guid(JObject body, params string[] names) => System.Guid.TryParse(Str(body, names), out var id) ? id : null;

        /// <summary>Persian and Arabic digits to ASCII, spaces removed.</summary>
        public static string Digits(string text) =>
            text == null ? null : new string(text.Where(c => !char.IsWhiteSpace(c)).Select(c => AsciiDigit(c) ?? c).ToArray());

        /// <summary>The ASCII digit for a Persian or Arabic digit; null for any other character.</summary>
        public static char? AsciiDigit(char c) =>
            c >= '۰' && c <= '۹' ? (char)('0' + c - '۰') : c >= '٠' && c <= '٩' ? (char)('0' + c - '٠') : null;

        /// <summary>Sets the named properties of an object from the members of a body that has them (lenient: "true" reads as true).</summary>
        public static void Patch(object target, JObject body, params string[] names)
        {
            foreach (var name in names)
            {
                var token = body.GetValue(name, StringComparison.OrdinalIgnoreCase);
                var property = target.GetType().GetProperty(name);
                if (token != null)
                    property.SetValue(target, token.Type == JTokenType.Null ? null : token.ToObject(property.PropertyType));
            }
        }
    }
}
