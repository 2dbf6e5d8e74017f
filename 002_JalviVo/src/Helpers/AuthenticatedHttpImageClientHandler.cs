/*
 * An HttpClientHandler that adds a bearer Authorization header to each request it sends, calling
 * the supplied callback at send time so the newest token is used instead of one captured at
 * construction.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalviVo.Helpers
{
    public class AuthenticatedHttpImageClientHandler : HttpClientHandler
    {
        private readonly Func<string> _getAccessToken;

        public AuthenticatedHttpImageClientHandler(Func<string> getAccessToken)
        {
            if (getAccessToken == null)
                throw new ArgumentNullException(nameof(getAccessToken));

            _getAccessToken = getAccessToken;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The request must not already carry an Authorization header, since Add throws for
            // this single-value header.
            request.Headers.Add("Authorization", "Bearer " + _getAccessToken.Invoke());

            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
