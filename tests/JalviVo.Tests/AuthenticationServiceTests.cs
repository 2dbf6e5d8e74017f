namespace JalviVo.Tests
{
    using AspNetIdentityAuthenticationService;
    using AspNetIdentityAuthenticationService.Enums;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using Xunit;

    [Collection("server")]
    public class AuthenticationServiceTests
    {
        private readonly ServerFixture server;

        public AuthenticationServiceTests(ServerFixture server) => this.server = server;

        private Uri TokenUri => new Uri(server.BaseUri, "oauth/token");

        [Fact]
        public async Task LoginWithSeededUserGivesOkWithAToken()
        {
            var result = await new AuthenticationService().LoginAsync(TokenUri.ToString(), "demo", "demo123");

            Assert.Equal(AuthenticationStatus.Ok, result.Status);
            Assert.False(string.IsNullOrEmpty(result.Token));
        }

        [Fact]
        public async Task WrongPasswordGivesUserOrPassIsIncorrect()
        {
            var result = await new AuthenticationService().LoginAsync(TokenUri, "demo", "wrong");

            Assert.Equal(AuthenticationStatus.UserOrPassIsIncorrect, result.Status);
            Assert.Null(result.Token);
        }

        [Fact]
        public async Task AddressWhereNothingListensGivesCannotAccessServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var result = await new AuthenticationService().LoginAsync(new Uri($"http://127.0.0.1:{port}/oauth/token"), "demo", "demo123");

            Assert.Equal(AuthenticationStatus.CannotAccessServer, result.Status);
        }

        [Fact]
        public void MalformedAddressThrowsBeforeAnyRequest()
        {
            // The exception leaves the call itself, not the returned task.
            Assert.Throws<UriFormatException>(() => { _ = (object)new AuthenticationService().LoginAsync("not an address", "demo", "demo123"); });
        }
    }
}
