/*
 * Shape of an OAuth error reply body, mapping its snake_case error and error_description fields.
 */
using Newtonsoft.Json;

namespace AspNetIdentityAuthenticationService.Models
{
    public class OAuthError
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
