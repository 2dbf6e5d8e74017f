/*
 * Read-only outcome of a login. Only the two-argument constructor sets the token, so results built
 * from a status alone have a null token.
 */
namespace AspNetIdentityAuthenticationService.Models
{
    using Enums;

    public class AuthenticationResult
    {

        public AuthenticationResult(AuthenticationStatus status)
        {
            Status = status;
        }

        public AuthenticationResult(AuthenticationStatus status, string token)
        {
            Token = token;
            Status = status;
        }

        public AuthenticationStatus Status { get; }

        public string Token { get; }
    }
}
