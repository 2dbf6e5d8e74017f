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

        public void Dispose() => App.StopAsync().GetAwaiter().GetResult();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
