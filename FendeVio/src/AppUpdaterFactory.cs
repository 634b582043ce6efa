namespace FendeVio.App;

/// <summary>
/// Factory for creating the appropriate IAppUpdater for the current environment.
/// </summary>
internal static class AppUpdaterFactory
{
    /// <summary>
    /// Base URL for Velopack releases.
    /// NEW users always install from /stable.
    /// Updates resolve from whatever channel the app was installed from.
    /// </summary>
    private const string BASE_URL = "https://files.valvotec.example/v16/install";

    /// <summary>
    /// The argument is not read; the Velopack updater against the stable URL is always returned.
    /// </summary>
    public static IAppUpdater Create(bool pretendUpdateAvailable = false)
    {
        return new VelopackAppUpdater(BASE_URL + "/stable", channel: null);
    }
}
