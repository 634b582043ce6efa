/*
 * Exposes the current access and refresh tokens with an expiry that may be absent, plus
 * cancellable async calls to fetch an access token or refresh tokens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FendeVio.App.Views.SignIn
{
    public interface IAccessTokenService
    {
        string AccessToken { get; }
        string RefreshToken { get; }
        DateTimeOffset? ExpiresAt { get; }
        Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
        Task<bool> RefreshTokensAsync(CancellationToken cancellationToken = default);
    }
}
