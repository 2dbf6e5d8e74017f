/*
 * Carries a single email address for a password reset.
 */
namespace JalviVo.Models.DTO
{
    public class ResetPasswordDto
    {
        public string Email { get; set; }
    }
}
