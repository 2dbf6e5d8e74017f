/*
 * Outcomes a login attempt can report, from success to unclassified failure.
 */
namespace AspNetIdentityAuthenticationService.Enums
{
    public enum AuthenticationStatus
    {
        Ok,
        CannotAccessServer,
        UserOrPassIsIncorrect,
        UnkownIssue
    }
}
