namespace JalviVo.Tests
{
    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Linq;
    using Xunit;

    /// <summary>
    /// Starts the server replacement on a free loopback port for the tests that share it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            App = ApiServer.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            App.StartAsync().GetAwaiter().GetResult();
            BaseUri = new Uri(App.Urls.First() + "/");
        }

        public WebApplication App { get; }

        public Uri BaseUri { get; }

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
            var user = (string)App.Services.GetRequiredService<ApiServer.ServerStore>().FindUserByName(name)["Id"];
            seed?.Invoke(user);
            Phone.LogIn(this, name, "pass123");
            return user;
        }

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
