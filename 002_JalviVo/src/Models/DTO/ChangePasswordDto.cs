/*
 * Holds a user id with the current and new password for a password change.
 */
using Realms;

namespace JalviVo.Models.DTO
{
    public class ChangePasswordDto
    {
        public string UserId { get; set; }

        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

    }
}
