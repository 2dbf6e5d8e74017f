/*
 * Pairs a typed verification status and its display texts with a token string.
 */
namespace JalviVo.Models
{
    public class VerifyPhoneNumberResponse
    {      
        public VerifyPhoneNumberResult Status { get; set; }
        public string StatusDisplayTitle { get; set; }
        public string StatusDescription { get; set; }
        public string Token { get; set; }
    }
}
