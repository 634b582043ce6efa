/*
 * Holds the current OIDC token set and refreshes it through OidcClient, with a single-slot
 * semaphore serializing every read and refresh. GetAccessTokenAsync refreshes on its own once the
 * expiry has passed, while RefreshTokensAsync forces a refresh. Both take the lock and then call
 * the same private routine, which updates all fields and raises TokenRefreshed on success. Every
 * lock wait is bounded by Timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient;

namespace FendeVio.App.Views.SignIn
{
    /// <summary>
    /// Simple access token container + thread-safe refresh service.
    /// </summary>
    public class AccessTokenService : IAccessTokenService, IDisposable
    {
        private readonly OidcClient _oidcClient;
        /// <summary>
        /// A count of 1 makes this a mutex. It is not re-entrant, which is why the public methods
        /// call _RefreshTokensAsync rather than each other while holding it.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private string _accessToken;
        private string _refreshToken;
        private DateTimeOffset? _expiresAt;
        private string _identityToken;
        private bool _disposed;

        /// <summary>
        /// Initialized to a no-op handler so that raising it never meets a null delegate when
        /// nobody has subscribed.
        /// </summary>
        public event EventHandler<AccessTokenRefreshedEventArgs> TokenRefreshed = (_, _) => { };
        /// <summary>
        /// Bounds each lock wait. When the wait times out, the member proceeds without holding the
        /// lock and skips Release, so the count stays at one.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(5);

        public AccessTokenService(OidcClient oidcClient, string accessToken, string refreshToken, DateTimeOffset? expiresAt = null, string identityToken = null)
        {
            _oidcClient = oidcClient ?? throw new ArgumentNullException(nameof(oidcClient));
            _accessToken = accessToken;
            _refreshToken = refreshToken;
            _expiresAt = expiresAt;
            _identityToken = identityToken;
        }

        public string AccessToken
        {
            get
            {
                var acquired = _lock.Wait(Timeout);
                try
                {
                    return _accessToken;
                }
                finally
                {
                    if (acquired)
                        _lock.Release();
                }
            }
        }

        public string RefreshToken
        {
            get
            {
                var acquired = _lock.Wait(Timeout);
                try
                {
                    return _refreshToken;
                }
                finally
                {
                    if (acquired)
                        _lock.Release();
                }
            }
        }

        public DateTimeOffset? ExpiresAt
        {
            get
            {
                var acquired = _lock.Wait(Timeout);
                try
                {
                    return _expiresAt;
                }
                finally
                {
                    if (acquired)
                        _lock.Release();
                }
            }
        }

        /// <summary>
        /// Returns a valid access token, refreshing if expired.
        /// </summary>
        public async Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default)
        {
            var acquired = await _lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false);
            try
            {
                // Example: with an expiry of 10:00 UTC, a call at 10:00 or later refreshes first.
                // With no expiry known, the stored token is returned as is.
                if (_expiresAt.HasValue && DateTimeOffset.UtcNow >= _expiresAt.Value.UtcDateTime)
                {
                    var refreshed = await _RefreshTokensAsync(cancellationToken).ConfigureAwait(false);
                    // A failed refresh yields null rather than the expired token.
                    if (!refreshed)
                        return null;
                }

                return _accessToken;
            }
            finally
            {
                if (acquired)
                    _lock.Release();
            }
        }

        /// <summary>
        /// Forces a refresh of the tokens. Returns true if refresh succeeded.
        /// </summary>
        public async Task<bool> RefreshTokensAsync(CancellationToken cancellationToken = default)
        {
            var acquired = await _lock.WaitAsync(Timeout, cancellationToken).ConfigureAwait(false);
            try
            {
                return await _RefreshTokensAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                if (acquired)
                    _lock.Release();
            }
        }

        private async Task<bool> _RefreshTokensAsync(CancellationToken cancellationToken)
        {
            // Without a refresh token, refreshing is impossible, so this returns false without
            // calling the server.
            if (string.IsNullOrEmpty(_refreshToken))
                return false;

            var result = await _oidcClient.RefreshTokenAsync(_refreshToken, cancellationToken: cancellationToken).ConfigureAwait(false);

            if (!result.IsError)
            {
                _accessToken = result.AccessToken;
                // The server may omit a new refresh token, in which case the old one is kept for
                // the next refresh.
                if (!string.IsNullOrEmpty(result.RefreshToken))
                {
                    _refreshToken = result.RefreshToken;
                }
                _expiresAt = result.AccessTokenExpiration;
                _identityToken = result.IdentityToken;

                // Fire token-refreshed event
                TokenRefreshed?.Invoke(this, new AccessTokenRefreshedEventArgs(_accessToken, _refreshToken, _expiresAt, _identityToken));

                return true;
            }

            // On an error result the existing tokens and expiry are left unchanged.
            return false;
        }

        public void Dispose()
        {
            // Repeat calls are ignored, so the semaphore is disposed only once.
            if (_disposed)
                return;
            _disposed = true;
            _lock.Dispose();
        }
    }
}
