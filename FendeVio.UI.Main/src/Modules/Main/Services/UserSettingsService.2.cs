using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.Modules.Main.Services
{
    /// <summary>
    /// Caches the roaming user settings and team settings, and pushes edits to the server through
    /// two debounced saves, one per settings object.
    /// </summary>
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;
        private readonly Action _debouncedSaveAction;
        
        private readonly Action _debouncedTeamSaveAction;
        private RoamingUserSettings _cachedRoamingUserSettings;
        private TeamWbpSettings _cachedTeamWbpSettings;

        /// <summary>
        /// Hands out a deep copy, so a caller's edits never reach the cache unless they pass the
        /// object back through Update or Save.
        /// </summary>
        public RoamingUserSettings RoamingUserSettings => _cachedRoamingUserSettings?.DeepCopy();

        // Cached at the same moment MyCompanyContactId is cached.
        private Contact _cachedMyCompanyContact;

        public async Task LoadRoamingUserSettings()
        {
            // A null result leaves the cache null; the two Ensure calls are then skipped, and
            // GetRoamingUserSettings throws on its second check.
            _cachedRoamingUserSettings = await _apiClient.RoamingUserSettings.GetAsync();
            _cachedRoamingUserSettings?.EnsureProposalDrawingSettings();
            _cachedRoamingUserSettings?.EnsureActiveDrawingSettings();
        }

        public async Task<RoamingUserSettings> GetRoamingUserSettings()
        {
            if (RoamingUserSettings == null)
            {
                // Lazy load as fallback if something went wrong during initialization
                await LoadRoamingUserSettings();
            }

            if (RoamingUserSettings == null)
            {
                throw new Exception("Expected RoamingUserSettings to load from the server.");
            }

            // RoamingUserSettings already returns a copy, so this is a second copy of that copy.
            return RoamingUserSettings.DeepCopy();
        }

        /// <summary>
        /// The cache is replaced only after the server save returns. If the save throws, the cache
        /// keeps its old value.
        /// </summary>
        public async Task SaveRoamingUserSettings(RoamingUserSettings newSettings)
        {
            await _apiClient.RoamingUserSettings.SaveAsync(newSettings);
            
            // Update the cache
            _cachedRoamingUserSettings = newSettings;
        }

        /// <summary>
        /// The cache takes this exact instance, not a copy, so later changes the caller makes to it
        /// are also saved by the debounced save.
        /// </summary>
        public void UpdateRoamingUserSettings(RoamingUserSettings settings)
        {
            _cachedRoamingUserSettings = settings;
            // This will reset the debounce timer every time it's called during typing
            _debouncedSaveAction();
        }

        /// <summary>
        /// Does nothing until the roaming settings have loaded; the change is not queued for later.
        /// </summary>
        public void SetActiveDrawingSettings(RoamingDrawingSettings active, DrawingSettingsSourceKind sourceKind, string sourceName, bool isDirty)
        {
            if (_cachedRoamingUserSettings == null)
            {
                return;
            }

            _cachedRoamingUserSettings.ActiveDrawingSettings = active;
            _cachedRoamingUserSettings.DrawingSettingsSourceKind = sourceKind;
            _cachedRoamingUserSettings.DrawingSettingsSourceName = sourceName;
            _cachedRoamingUserSettings.IsDrawingSettingsDirty = isDirty;

            // Personal source: maintain the compatibility scalar so legacy readers and the
            // StatusBar continue to see the right name. Team source leaves both alone.
            if (sourceKind == DrawingSettingsSourceKind.Personal)
            {
                // DrawingSettingsName is left unchanged for any source kind other than Personal.
                _cachedRoamingUserSettings.DrawingSettingsName = sourceName;
            }

            _debouncedSaveAction();
        }

        public async Task SaveTeamDrawingConfigurationsAsync(List<RoamingDrawingSettings> configurations)
        {
            // The server response is used as a whole only when no team settings are cached yet.
            var updatedTeamSettings = await _apiClient.TeamWbpSettings.UpdateDrawingConfigurationsAsync(configurations);
            // If we don't have team settings cached, the server response is the best representation we have.
            // Otherwise, merge: keep our cached ACL/version metadata but bump the list to whatever the server saved.
            if (_cachedTeamWbpSettings == null)
            {
                _cachedTeamWbpSettings = updatedTeamSettings;
            }
            else
            {
                // Falls back to the list that was sent when the server returns no list, so the
                // cache never ends up with a null list from this call.
                _cachedTeamWbpSettings.DrawingSettingsConfigurations =
                    updatedTeamSettings.DrawingSettingsConfigurations ?? configurations;
            }
        }

        /// <summary>
        /// A layout change made before the settings load is dropped.
        /// </summary>
        public void UpdateCachedDockLayout(string layoutXml)
        {
            if (_cachedRoamingUserSettings == null)
            {
                return;
            }

            if (_cachedRoamingUserSettings.DockLayoutSettings == null)
            {
                _cachedRoamingUserSettings.DockLayoutSettings = new DockLayoutSettings();
            }

            _cachedRoamingUserSettings.DockLayoutSettings.EditorDockLayoutXml = layoutXml;
        // This ensures it eventually saves to Mongo
            _debouncedSaveAction();
        }

        public void SetKeepQuickFilterClosed(bool keepClosed)
        {
            if (_cachedRoamingUserSettings == null)
            {
                return;
            }

            _cachedRoamingUserSettings.EditorSettings ??= new EditorSettings();
            _cachedRoamingUserSettings.EditorSettings.KeepQuickFilterClosed = keepClosed;

            // This ensures it eventually saves to Mongo
            _debouncedSaveAction();
        }

        public void SetChangeLogCacheMode(ChangeLogCacheMode mode)
        {
            if (_cachedRoamingUserSettings == null)
            {
                return;
            }

            _cachedRoamingUserSettings.EditorSettings ??= new EditorSettings();
            _cachedRoamingUserSettings.EditorSettings.ChangeLogCacheMode = mode;

            _debouncedSaveAction();
        }

        /// <summary>
        /// This is async void because it is invoked through the debounce Action.
        /// </summary>
        private async void ExecuteDebouncedSave()
        {
            try
            {
                if (_cachedRoamingUserSettings == null)
                {
                    return;
                }
                
                await _apiClient.RoamingUserSettings.SaveAsync(_cachedRoamingUserSettings);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, since this
                // method has no caller that could await it.
                _errorLogger?.Catch(ex, rethrow:false);
            }
        }

        /// <summary>
        /// Returns the default cover page template for estimate packages.
        /// Creates a new CoverPageProfile on first request (lazy initialization).
        /// </summary>
        public CoverPageProfile GetDefaultCoverPageTemplate()
        {
            // This is a deep copy, so the new CoverPageSettings created below is never written to
            // the cache or saved.
            var settings = RoamingUserSettings;
            if (settings == null)
            {
                return null;
            }

            if (settings.CoverPageSettings == null)
            {
                settings.CoverPageSettings = new CoverPageSettings();
            }

            // Returns null when no DefaultCoverPage is set on the new or existing
            // CoverPageSettings.
            return settings?.CoverPageSettings?.DefaultCoverPage;
        }

        // ========== Team-Level WBP Settings ==========

        /// <summary>
        /// Gets a deep copy of the cached Team WBP Settings.
        /// Returns null if team settings have not been loaded yet.
        /// </summary>
        public TeamWbpSettings TeamWbpSettings => _cachedTeamWbpSettings?.DeepCopy();

        /// <summary>
        /// Retrieves (and caches) the Team WBP Settings from the server.
        /// </summary>
        public async Task<TeamWbpSettings> GetTeamWbpSettingsAsync()
        {
            // GetTeamWbpSettingsAsync and LoadTeamWbpSettingsAsync do the same work; this one also
            // returns the uncopied instance that is now cached.
            var settings = await _apiClient.TeamWbpSettings.GetAsync();
            _cachedTeamWbpSettings = settings;
            await RefreshMyCompanyContactAsync(settings?.MyCompanyContactId);
            return settings;
        }

        /// <summary>
        /// Loads the team-level WBP settings from the server and caches them.
        /// </summary>
        public async Task LoadTeamWbpSettingsAsync()
        {
            _cachedTeamWbpSettings = await _apiClient.TeamWbpSettings.GetAsync();
            await RefreshMyCompanyContactAsync(_cachedTeamWbpSettings?.MyCompanyContactId);
        }

        /// <summary>
        /// Saves updated team-level WBP settings to the server and updates the cache.
        /// </summary>
        public async Task UpdateTeamWbpSettingsAsync(TeamWbpSettings settings)
        {
            await _apiClient.TeamWbpSettings.UpdateAsync(settings);
            // The cache holds the caller's instance, and the contact is refreshed even when
            // MyCompanyContactId has not changed.
            _cachedTeamWbpSettings = settings;
            await RefreshMyCompanyContactAsync(settings?.MyCompanyContactId);
        }

        /// <summary>
        /// Updates the cached team-level WBP settings with a debounced save.
        /// Mirrors the pattern used by UpdateRoamingUserSettings.
        /// </summary>
        public void UpdateTeamWbpSettings(TeamWbpSettings settings)
        {
            // The old id is captured before the cache is replaced, so the contact refresh runs
            // only when the id actually changes, ignoring case.
            var previousContactId = _cachedTeamWbpSettings?.MyCompanyContactId;
            _cachedTeamWbpSettings = settings;
            _debouncedTeamSaveAction();

            if (!string.Equals(previousContactId, settings?.MyCompanyContactId, StringComparison.OrdinalIgnoreCase))
            {
                // Fire-and-forget: MyCompanyContact may still return the previous contact until
                // the refresh completes.
                _ = RefreshMyCompanyContactAsync(settings?.MyCompanyContactId);
            }
        }

        private async void ExecuteDebouncedTeamSave()
        {
            try
            {
                if (_cachedTeamWbpSettings == null) return;
                await _apiClient.TeamWbpSettings.UpdateAsync(_cachedTeamWbpSettings);
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex, rethrow: false);
            }
        }

        public Contact MyCompanyContact => _cachedMyCompanyContact;

        /// <summary>
        /// If the contact's id matches the current <see cref="TeamWbpSettings.MyCompanyContactId"/>,
        /// refresh the cache without re-calling the Contact API. No-op otherwise.
        /// </summary>
        public void ReplaceMyCompanyContactIfCurrent(Contact contact)
        {
            // Accepts a contact only when it matches the current MyCompanyContactId; otherwise a
            // stale or unrelated contact would replace the cached one.
            if (contact == null || string.IsNullOrEmpty(contact.Id))
            {
                return;
            }
            if (!string.Equals(_cachedTeamWbpSettings?.MyCompanyContactId, contact.Id, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            _cachedMyCompanyContact = contact;
        }

        private async Task RefreshMyCompanyContactAsync(string contactId)
        {
            // A null or empty id clears the contact without calling the API.
            if (string.IsNullOrEmpty(contactId))
            {
                _cachedMyCompanyContact = null;
                return;
            }
            try
            {
                // Fetches every contact and matches the id ignoring case. When nothing matches,
                // the cache is set to null and the miss is logged.
                var contacts = await _apiClient.Contacts.GetAllContactsAsync();
                var match = contacts?.Find(c => string.Equals(c.Id, contactId, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                {
                    _errorLogger?.LogEventForAnalysis(
                        $"UserSettingsService: TeamWbpSettings.MyCompanyContactId '{contactId}' did not resolve to a Contact. Falling back to empty My:* header fields.");
                }
                _cachedMyCompanyContact = match;
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex, rethrow: true);
                // This line runs only if the logger returns instead of rethrowing; otherwise the
                // previous contact stays cached.
                _cachedMyCompanyContact = null;
            }
        }
    }
}
