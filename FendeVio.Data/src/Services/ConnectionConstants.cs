namespace FendeVio.Data.Services
{
    /// <summary>
    /// ACCOUNTS_HOST ends with a slash and API_HOST does not, so paths joined to each must account
    /// for that.
    /// </summary>
    public static class ConnectionConstants
    {
        /// <summary>
        /// The URL for the accounts service (host).
        /// </summary>
        public const string ACCOUNTS_HOST = "https://accounts.estimator.example/";

        /// <summary>
        /// The URL for update checks (host).
        /// </summary>
        public const string UPDATE_CHECK_URL = "https://files.estimator.example/v16/install/stable";

        /// <summary>
        /// All endpoint paths are independent of this host string.
        /// </summary>
        public const string API_HOST = "https://api.estimator.example";
    }
}
