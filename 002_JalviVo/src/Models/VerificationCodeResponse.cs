namespace JalviVo.Models
{
    public class VerificationCodeResponse
    {
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Sent as a number; 0 is Success.
        /// </summary>
        public VerificationCodeRequestStatus Status { get; set; }
        public string StatusDescription { get; set; }
        public string StatusDisplayTitle { get; set; }
    }
}
