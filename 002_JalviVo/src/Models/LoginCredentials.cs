namespace JalviVo.Models
{
    /// <summary>
    /// What "keep me logged in" stores, so the app can log in again without asking.
    /// </summary>
    public class LoginCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool KeepMeLoggedIn { get; set; }
        public string UserId { get; set; }
    }
}
