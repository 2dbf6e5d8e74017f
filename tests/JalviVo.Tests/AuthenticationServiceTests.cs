namespace JalviVo.Tests
{
    using AspNetIdentityAuthenticationService;
    using AspNetIdentityAuthenticationService.Enums;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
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
        public async Task BadRequestWithAnHtmlPageGivesUnkownIssue()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // A proxy's error page: 400 with HTML instead of the OAuth error JSON.
            var answered = listener.GetContextAsync().ContinueWith(t =>
            {
                var response = t.Result.Response;
                var page = Encoding.UTF8.GetBytes("<html><body><h1>400 Bad Request</h1></body></html>");
                response.StatusCode = 400;
                response.ContentType = "text/html";
                response.OutputStream.Write(page, 0, page.Length);
                response.Close();
            });

            var result = await new AuthenticationService().LoginAsync(new Uri($"http://127.0.0.1:{port}/oauth/token"), "demo", "demo123");
            await answered;
            listener.Stop();

            Assert.Equal(AuthenticationStatus.UnkownIssue, result.Status);
            Assert.Null(result.Token);
        }

        [Fact]
        public void MalformedAddressThrowsBeforeAnyRequest()
        {
            // The exception leaves the call itself, not the returned task.
            Assert.Throws<UriFormatException>(() => { _ = (object)new AuthenticationService().LoginAsync("not an address", "demo", "demo123"); });
        }
    }
}
