namespace JalviVo.Tests
{
    using Microsoft.AspNetCore.Builder;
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

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
