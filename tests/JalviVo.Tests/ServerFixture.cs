namespace JalviVo.Tests
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.DependencyInjection;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Starts the server replacement on a free loopback port for the tests that share it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        // Medical devices of the server's catalogue.
        public const string AccuChek = "c015ec6b-edec-4f91-bb73-5f1a07dfba2a";
        public const string OmronM3 = "cc19d6f5-0346-4cbf-bafe-98161e3f0295";

        public ServerFixture()
        {
            App = ApiServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            App.StartAsync().GetAwaiter().GetResult();
            BaseUri = new Uri(App.Urls.First() + "/");
        }

        public WebApplication App { get; }

        public Uri BaseUri { get; }

        public ApiServer.ServerStore Store => App.Services.GetRequiredService<ApiServer.ServerStore>();

        /// <summary>
        /// Creates an account on the server, as the register page does.
        /// </summary>
        public void Register(string userName, string password)
        {
            var hash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(password)));
            using var client = new System.Net.Http.HttpClient();
            var body = new System.Net.Http.StringContent(
                $"{{\"User\":{{\"UserName\":\"{userName}\",\"ClientPassword\":\"{hash}\"}}}}", System.Text.Encoding.UTF8, "application/json");
            client.PostAsync(new Uri(BaseUri, "api/app/RegisterUser"), body).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Registers a new user, gives the server the records the user already has (seed gets the
        /// user's id) and logs in as that user from the app's start.
        /// </summary>
        public string LogInAsNewUser(Action<string> seed = null)
        {
            var name = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Register(name, "pass123");
            var user = (string)Store.FindUserByName(name)["Id"];
            seed?.Invoke(user);
            Phone.LogIn(this, name, "pass123");
            return user;
        }

        /// <summary>
        /// A record the user already has on the server (from another phone, say).
        /// </summary>
        public string Seed(string entity, string user, object row)
        {
            var data = JObject.FromObject(row);
            data["Id"] ??= Guid.NewGuid().ToString();
            data["IsDeleted"] = false;
            data["ISV"] = false;
            data["UserId"] = user;
            Store.Put(entity, data, user);
            return (string)data["Id"];
        }

        /// <summary>
        /// A glucose reading of the test state with the given code, with the profile's limits of
        /// the day (before a meal 70..130, after a meal 70..180), to be seeded.
        /// </summary>
        public object Reading(string code, double value, DateTimeOffset time, double? hbA1c = null)
        {
            return new
            {
                TestStateId = SharedId("TestState", "Code", code), Value = value, HbA1c = hbA1c, TestTime = time,
                MinimumBeforeMeal = 70, MaximumBeforeMeal = 130, MinimumAfterMeal = 70, MaximumAfterMeal = 180,
            };
        }

        /// <summary>
        /// The id of the reference record (shared by all users) whose field has the given value.
        /// </summary>
        public string SharedId(string entity, string field, string value)
        {
            return (string)Store.Visible(entity, null).Select(row => row.Data).First(row => (string)row[field] == value)["Id"];
        }

        /// <summary>
        /// A basket the user filled earlier: devices and quantities in the draft order on the server.
        /// </summary>
        public void Basket(string user, params (string Device, int Quantity)[] rows)
        {
            lock (Store.Gate)
            {
                var order = Store.DraftOrderOf(Guid.Parse(user), true);
                foreach (var (device, quantity) in rows)
                {
                    Store.AddToOrder(order, Store.Find("MedicalDevice", device).Data, quantity);
                }
            }
        }

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// A server on a free loopback port that answers every request with one status and body (a
    /// proxy's error page, say); one that signs in gives a token first, as a back end that fails
    /// after the sign-in.
    /// </summary>
    public sealed class FailingServer : IDisposable
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();

        public FailingServer(int status, string body, bool signsIn = false)
        {
            BaseUri = new Uri($"http://127.0.0.1:{FreePort()}/");
            listener.Prefixes.Add(BaseUri.ToString());
            listener.Start();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var token = signsIn && context.Request.Url.AbsolutePath == "/oauth/token";
                    var text = System.Text.Encoding.UTF8.GetBytes(token ? "{\"access_token\":\"signed-in\"}" : body);
                    context.Response.StatusCode = token ? 200 : status;
                    context.Response.ContentType = token ? "application/json" : "text/html";
                    context.Response.OutputStream.Write(text, 0, text.Length);
                    context.Response.Close();
                }
            });
        }

        public Uri BaseUri { get; }

        /// <summary>
        /// A loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void Dispose() => listener.Stop();
    }
}
