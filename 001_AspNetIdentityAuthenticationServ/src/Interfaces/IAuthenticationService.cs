/*
 * Contract for credential login, taking the endpoint either as a Uri or as a string address and
 * returning a status.
 */
namespace AspNetIdentityAuthenticationService.Interfaces
{
    using Models;
    using System;
    using System.Threading.Tasks;

    public interface IAuthenticationService
    {
        Task<AuthenticationResult> LoginAsync(Uri authenticationUri, string username, string password);

        Task<AuthenticationResult> LoginAsync(string authenticationAddress, string username, string password);
    }
}
