/*
 * Shape of the token endpoint's JSON reply. Of its fields, the service reads only AccessToken, and
 * ExpiresIn is nullable so a missing expires_in field stays null.
 */
namespace AspNetIdentityAuthenticationService.Models
{
    using Newtonsoft.Json;

    internal class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("expires_in")]
        public int? ExpiresIn { get; set; }
    }
}
