using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Covers three stores: roaming user settings, team WBP settings and the personal project card.
    /// Several members only change memory: UpdateRoamingUserSettings, UpdateCachedDockLayout,
    /// SetKeepQuickFilterClosed, SetChangeLogCacheMode and UpdateTeamWbpSettings. Those changes
    /// persist only through SaveRoamingUserSettings or UpdateTeamWbpSettingsAsync.
    /// RoamingUserSettings and TeamWbpSettings can be null until the matching load succeeds, and
    /// GetTeamWbpSettingsAsync returns null when no team is selected or the fetch fails.
    /// SetActiveDrawingSettings sets a working copy without saving it as a global profile.
    /// ReplaceMyCompanyContactIfCurrent applies a saved card only while the edited snapshot is
    /// still current, so an older write cannot overwrite a later edit.
    /// </summary>
    public interface IUserSettingsService
    {
        /// <summary>
        /// Gets the user's roaming user settings from the MasterDB database.
        /// </summary>
        /// <returns>The roaming user settings.</returns>
        Task<RoamingUserSettings> GetRoamingUserSettings();

        /// <summary>
        /// Asynchronously loads the roaming settings into the in-memory cache.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task LoadRoamingUserSettings();

        /// <summary>
        /// Saves the user's roaming user settings to the MasterDB database.
        /// </summary>
        /// <param name="newSettings"></param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task SaveRoamingUserSettings(RoamingUserSettings newSettings);

        /// <summary>
        /// Gets the default cover page profile.
        /// </summary>
        /// <returns></returns>
        CoverPageProfile GetDefaultCoverPageTemplate();

        /// <summary>
        /// The in-memory roaming settings cache.
        /// </summary>
        RoamingUserSettings? RoamingUserSettings { get; }

        /// <summary>
        /// Updates the in-memory roaming settings from an external source. Does not persist - the
        /// caller is responsible for writing to the cloud.
        /// </summary>
        /// <param name="settings"></param>
        void UpdateRoamingUserSettings(RoamingUserSettings settings);

        /// <summary>
        /// Makes the supplied global drawing settings the active working copy without marking them
        /// as a saved global profile. The configured source identifies the baseline that the
        /// dirty rail should compare and reset against.
        /// </summary>
        void SetActiveDrawingSettings(
            RoamingDrawingSettings active,
            DrawingSettingsSourceKind sourceKind,
            string? sourceName,
            bool isDirty);

        /// <summary>
        /// Persists the team's global drawing-setting library for team fan-out.
        /// </summary>
        Task SaveTeamDrawingConfigurationsAsync(List<RoamingDrawingSettings> configurations);

        /// <summary>
        /// Updates the in-memory copy of the dock layout XML so the latest layout can be
        /// persisted with the roaming user settings.
        /// </summary>
        /// <param name="layoutXml">The latest result of <c>DockManager.SaveLayout()</c>.</param>
        void UpdateCachedDockLayout(string layoutXml);

        /// <summary>
        /// Updates the in-memory SearchJobs "Keep Filter Closed" preference before the next
        /// roaming user settings save.
        /// </summary>
        void SetKeepQuickFilterClosed(bool keepClosed);

        /// <summary>
        /// Updates the in-memory change-log cache mode preference before the next roaming user
        /// settings save.
        /// </summary>
        void SetChangeLogCacheMode(ChangeLogCacheMode mode);

        /// <summary>
        /// Fetches team WBP settings from the WBP Database.
        /// </summary>
        /// <returns>The team's WBP settings, or null when no team is selected or the fetch fails.</returns>
        Task<TeamWbpSettings?> GetTeamWbpSettingsAsync();

        /// <summary>
        /// Saves updated team WBP settings to the WBP Database.
        /// </summary>
        Task UpdateTeamWbpSettingsAsync(TeamWbpSettings settings);

        /// <summary>
        /// The in-memory copy of the team WBP settings. Null until a fetch succeeds while a team is selected.
        /// </summary>
        TeamWbpSettings? TeamWbpSettings { get; }

        /// <summary>
        /// Force a (re)load of team WBP settings from the WBP Database.
        /// </summary>
        Task LoadTeamWbpSettingsAsync();

        /// <summary>
        /// Replace the in-memory team WBP settings without round-tripping WBP for each field write.
        /// The edited snapshot is sent back through <see cref="UpdateTeamWbpSettingsAsync"/>.
        /// </summary>
        void UpdateTeamWbpSettings(TeamWbpSettings settings);

        /// <summary>
        /// This client's own personal project card (company/person info auto-filled into new
        /// jobs). Absent until the user saves one.
        /// </summary>
        Contact? MyCompanyContact { get; }

        /// <summary>
        /// Applies a freshly saved personal project card only when the caller still observes the
        /// same local snapshot that was edited. This prevents an older write from overwriting a
        /// later user edit after the first write returns.
        /// </summary>
        void ReplaceMyCompanyContactIfCurrent(Contact contact);
    }
}
