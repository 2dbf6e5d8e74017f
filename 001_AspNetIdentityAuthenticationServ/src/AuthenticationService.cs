/*
 * Logs a user in with the OAuth password grant by posting the credentials as a form to the given
 * endpoint and reading the JSON token reply. Each outcome becomes an AuthenticationStatus. The
 * string overload parses the address into a Uri and passes it to the Uri overload.
 */
namespace AspNetIdentityAuthenticationService
{
    using Enums;
    using Flurl.Http;
    using Interfaces;
    using Models;
    using Newtonsoft.Json;
    using System;
    using System.Threading.Tasks;

    public class AuthenticationService : IAuthenticationService
    {
        public async Task<AuthenticationResult> LoginAsync(Uri authenticationUri, string username, string password)
        {
            Token tokenModel;
            try
            {
                // Flurl throws FlurlHttpException for a non-success status as well as for a
                // transport failure, so both rejected logins and unreachable servers land in the
                // catch below.
                tokenModel = await $"{authenticationUri}".PostUrlEncodedAsync(new { grant_type = "password", username = username, password = password }).ReceiveJson<Token>();
            }
            catch (FlurlHttpException ex)
            {
                // An incomplete call means no response arrived, so there is no status code to
                // inspect.
                if (!ex.Call.Completed)
                {
                    return new AuthenticationResult(AuthenticationStatus.CannotAccessServer);
                }

                if(ex.Call.HttpStatus == System.Net.HttpStatusCode.BadRequest)
                {
                    string errorResponse = await ex.Call.Response.Content.ReadAsStringAsync();
                    // A 400 reply body of JSON null, or one that is not JSON (such as an HTML error
                    // page), yields a null model, hence the null check.
                    var model = JsonConvert.DeserializeObject<OAuthError>(errorResponse, new JsonSerializerSettings { Error = (sender, args) => args.ErrorContext.Handled = true });
                    // Only the invalid_grant code means bad credentials; any other 400 error is
                    // reported as unknown.
                    if(model?.Error == "invalid_grant")
                    {
                        return new AuthenticationResult(AuthenticationStatus.UserOrPassIsIncorrect);
                    }
                    return new AuthenticationResult(AuthenticationStatus.UnkownIssue);
                }

                // Any other status, such as 401 or 500, is reported as unknown.
                return new AuthenticationResult(AuthenticationStatus.UnkownIssue);

            }

            return new AuthenticationResult(AuthenticationStatus.Ok, tokenModel.AccessToken);
        }

        /// <summary>
        /// The Uri constructor throws for a null or malformed address before any request is sent.
        /// </summary>
        public Task<AuthenticationResult> LoginAsync(string authenticationAddress, string username, string password)
        {
            var url = new Uri(authenticationAddress);
            return LoginAsync(url, username, password);
        }
    }
}
