/*
 * Calls LoginAsync directly against the test server's token endpoint and checks which
 * AuthenticationStatus each outcome gives. The outcomes are right credentials, a wrong password,
 * an address with nothing listening, a 400 answer carrying HTML instead of JSON, and a malformed
 * address string.
 */
namespace JalviVo.Tests
{
    using AspNetIdentityAuthenticationService;
    using AspNetIdentityAuthenticationService.Enums;
    using System;
    using System.Threading.Tasks;
    using Xunit;

    [Collection("server")]
    public class AuthenticationServiceTests
    {
        private readonly ServerFixture server;

        public AuthenticationServiceTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// A new Uri is built on each use, with oauth/token resolved relative to the fixture's
        /// BaseUri.
        /// </summary>
        private Uri TokenUri => new Uri(server.BaseUri, "oauth/token");

        [Fact]
        public async Task LoginWithSeededUserGivesOkWithAToken()
        {
            // This test passes the address as a string; the others pass a Uri, so both overloads
            // are exercised.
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
            // Nothing is started on the port FreePort gives, so the connection itself fails rather
            // than the server answering.
            var result = await new AuthenticationService().LoginAsync(new Uri($"http://127.0.0.1:{FailingServer.FreePort()}/oauth/token"), "demo", "demo123");

            Assert.Equal(AuthenticationStatus.CannotAccessServer, result.Status);
        }

        [Fact]
        public async Task BadRequestWithAnHtmlPageGivesUnkownIssue()
        {
            // A proxy's error page: 400 with HTML instead of the OAuth error JSON.
            using var proxy = new FailingServer(400, "<html><body><h1>400 Bad Request</h1></body></html>");

            // Even a 400 answer with an HTML body must give no token and must not be read as wrong
            // credentials.
            var result = await new AuthenticationService().LoginAsync(new Uri(proxy.BaseUri, "oauth/token"), "demo", "demo123");

            Assert.Equal(AuthenticationStatus.UnkownIssue, result.Status);
            Assert.Null(result.Token);
        }

        /// <summary>
        /// The task is cast to object and never awaited, so Assert.Throws passes only if LoginAsync
        /// throws before returning a task.
        /// </summary>
        [Fact]
        public void MalformedAddressThrowsBeforeAnyRequest()
        {
            // The exception leaves the call itself, not the returned task.
            Assert.Throws<UriFormatException>(() => { _ = (object)new AuthenticationService().LoginAsync("not an address", "demo", "demo123"); });
        }
    }
}
