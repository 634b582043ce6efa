/*
 * Carries the token set as it stands right after a successful refresh, so that subscribers can
 * store it.
 */
using System;

namespace FendeVio.App.Views.SignIn
{
    /// <summary>
    /// Event args emitted when tokens are refreshed.
    /// </summary>
    public class AccessTokenRefreshedEventArgs : EventArgs
    {
        public string AccessToken { get; }
        public string RefreshToken { get; }
        /// <summary>
        /// Null means no expiry is known, and AccessTokenService then never refreshes on time
        /// alone.
        /// </summary>
        public DateTimeOffset? ExpiresAt { get; }
        public string IdentityToken { get; }

        public AccessTokenRefreshedEventArgs(string accessToken, string refreshToken, DateTimeOffset? expiresAt, string identityToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresAt = expiresAt;
            IdentityToken = identityToken;
        }
    }
}
