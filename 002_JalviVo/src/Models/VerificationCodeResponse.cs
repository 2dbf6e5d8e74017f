/*
 * Carries a username and password together with an integer status and its description and display
 * title.
 */
namespace JalviVo.Models
{
    public class VerificationCodeResponse
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int Status { get; set; }
        public string StatusDescription { get; set; }
        public string StatusDisplayTitle { get; set; }
    }
}
