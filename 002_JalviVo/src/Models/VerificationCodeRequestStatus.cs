namespace JalviVo.Models
{
    /// <summary>
    /// The outcome of exchanging an SMS code for the user's credentials.
    /// </summary>
    public enum VerificationCodeRequestStatus
    {
        Success,
        IncorrectVerificationCode,
        VerificationCodeExpired
    }
}
