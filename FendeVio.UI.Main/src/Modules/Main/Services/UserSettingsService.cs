/*
 * Caches roaming user settings, team WBP settings and the team's "My Company" contact on the
 * client. Async methods save to the server first and replace the cache only on success.
 * Synchronous setters change the cache and trigger a debounced save that later sends the whole
 * cached object and logs failures instead of throwing. Public getters return deep copies, so
 * callers cannot change the cache through them. Every team settings load or save refreshes the My
 * Company contact by looking up its id in the full contact list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.UI.Reporting;

namespace FendeVio.Modules.Main.Services
{
    public class UserSettingsService : IUserSettingsService
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IApiClient _apiClient;

        private readonly Action _debouncedSaveAction;
        private readonly Action _debouncedTeamSaveAction;

        private RoamingUserSettings _cachedRoamingUserSettings;

        public UserSettingsService(IApiClient apiClient, IErrorLogger errorLogger)
        {
            _apiClient = apiClient;
            _errorLogger = errorLogger;
            // Setters call these wrapped actions instead of saving directly.
            _debouncedSaveAction = Debouncer.Debounce(ExecuteDebouncedSave);
            _debouncedTeamSaveAction = Debouncer.Debounce(ExecuteDebouncedTeamSave);
        }

        /// <summary>
        /// Each read makes a fresh deep copy; null until settings are loaded.
        /// </summary>
        public RoamingUserSettings RoamingUserSettings => _cachedRoamingUserSettings?.DeepCopy();

        public async Task LoadRoamingUserSettings()
        {
            try
            {
                // The server may return null; the Ensure calls run only on a loaded object. The
                // catch rethrows unchanged.
                _cachedRoamingUserSettings = await _apiClient.RoamingUserSettings.GetAsync();

                _cachedRoamingUserSettings?.EnsureProposalDrawingSettings();
                _cachedRoamingUserSettings?.EnsureActiveDrawingSettings();
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Loads only when nothing is cached, and throws if the load still yields null. Each
        /// RoamingUserSettings read copies, so the returned object is independent of the cache.
        /// </summary>
        public async Task<RoamingUserSettings> GetRoamingUserSettings()
        {
            if (RoamingUserSettings == null)
            {
                await LoadRoamingUserSettings();
            }

            if (RoamingUserSettings == null)
            {
                throw new Exception("Expected RoamingUserSettings to load from the server.");
            }

            return RoamingUserSettings.DeepCopy();
        }

        public async Task SaveRoamingUserSettings(RoamingUserSettings newSettings)
        {
            try
            {
                // The cache changes only after a successful save. It stores the caller's object
                // itself, so later edits by the caller reach the cache.
                await _apiClient.RoamingUserSettings.SaveAsync(newSettings);
                _cachedRoamingUserSettings = newSettings;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the given reference without copying, then schedules the debounced save.
        /// </summary>
        public void UpdateRoamingUserSettings(RoamingUserSettings settings)
        {
            _cachedRoamingUserSettings = settings;
            _debouncedSaveAction();
        }

        /// <summary>
        /// Does nothing before settings are loaded. A Team source also sets DrawingSettingsName:
        /// kind Team with name "X" sets both name fields to "X".
        /// </summary>
        public void SetActiveDrawingSettings(RoamingDrawingSettings active, DrawingSettingsSourceKind sourceKind, string sourceName, bool isDirty)
        {
            if (_cachedRoamingUserSettings == null) return;
            _cachedRoamingUserSettings.ActiveDrawingSettings = active;
            _cachedRoamingUserSettings.DrawingSettingsSourceKind = sourceKind;
            _cachedRoamingUserSettings.DrawingSettingsSourceName = sourceName;
            _cachedRoamingUserSettings.IsDrawingSettingsDirty = isDirty;
            if (sourceKind == DrawingSettingsSourceKind.Team) _cachedRoamingUserSettings.DrawingSettingsName = sourceName;
            _debouncedSaveAction();
        }

        public async Task SaveTeamDrawingConfigurationsAsync(List<RoamingDrawingSettings> configurations)
        {
            // An empty cache takes the whole server result. Otherwise only the configurations are
            // replaced, using the supplied list when the server returns none.
            var savedSettings = await _apiClient.TeamWbpSettings.UpdateDrawingConfigurationsAsync(configurations);
            if (_cachedTeamWbpSettings == null)
                _cachedTeamWbpSettings = savedSettings;
            else
                _cachedTeamWbpSettings.DrawingSettingsConfigurations = savedSettings.DrawingSettingsConfigurations ?? configurations;
        }

        /// <summary>
        /// Does nothing before load, and creates DockLayoutSettings when missing.
        /// </summary>
        public void UpdateCachedDockLayout(string layoutXml)
        {
            if (_cachedRoamingUserSettings == null) return;
            if (_cachedRoamingUserSettings.DockLayoutSettings == null)
                _cachedRoamingUserSettings.DockLayoutSettings = new DockLayoutSettings();
            _cachedRoamingUserSettings.DockLayoutSettings.EditorDockLayoutXml = layoutXml;
            _debouncedSaveAction();
        }

        public void SetKeepQuickFilterClosed(bool keepClosed)
        {
            if (_cachedRoamingUserSettings == null) return;
            // Creates EditorSettings on demand; the same pattern applies in SetChangeLogCacheMode.
            _cachedRoamingUserSettings.EditorSettings ??= new EditorSettings();
            _cachedRoamingUserSettings.EditorSettings.KeepQuickFilterClosed = keepClosed;
            _debouncedSaveAction();
        }

        public void SetChangeLogCacheMode(ChangeLogCacheMode mode)
        {
            if (_cachedRoamingUserSettings == null) return;
            _cachedRoamingUserSettings.EditorSettings ??= new EditorSettings();
            _cachedRoamingUserSettings.EditorSettings.ChangeLogCacheMode = mode;
            _debouncedSaveAction();
        }

        /// <summary>
        /// Exceptions from an async void method cannot reach a caller, so they are logged here. The
        /// cache is read when the save runs, so it includes every change made before then.
        /// </summary>
        private async void ExecuteDebouncedSave()
        {
            try
            {
                if (_cachedRoamingUserSettings == null) return;
                await _apiClient.RoamingUserSettings.SaveAsync(_cachedRoamingUserSettings);
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex);
            }
        }

        /// <summary>
        /// Returns null when roaming settings are not loaded, or when the cached settings hold no
        /// default cover page.
        /// </summary>
        public CoverPageProfile GetDefaultCoverPageTemplate()
        {
            if (RoamingUserSettings == null) return null;
            if (RoamingUserSettings.CoverPageSettings == null) RoamingUserSettings.CoverPageSettings = new CoverPageSettings();
            return RoamingUserSettings?.CoverPageSettings?.DefaultCoverPage;
        }

        /// <summary>
        /// Replaced by the load, get and update methods and by the debounced setter.
        /// </summary>
        private TeamWbpSettings _cachedTeamWbpSettings;

        /// <summary>Cached current result of API data for TeamWbpSettings. May be stale.</summary>
        public TeamWbpSettings TeamWbpSettings => _cachedTeamWbpSettings?.DeepCopy();

        /// <summary>
        /// Loads Team WBP settings and overwrites cached version. Throws exception if api data is null.
        /// </summary>
        public async Task<TeamWbpSettings> GetTeamWbpSettingsAsync()
        {
            // The contact refresh is awaited, so MyCompanyContact is in step with the returned
            // settings when the task completes.
            var settings = await _apiClient.TeamWbpSettings.GetAsync();
            if (settings == null)
                throw new InvalidOperationException("Expected TeamWbpSettings to load from the server.");
            _cachedTeamWbpSettings = settings;
            await RefreshMyCompanyContactAsync(settings.MyCompanyContactId);
            return settings;
        }

        /// <summary>Reload from server and cache.</summary>
        public async Task LoadTeamWbpSettingsAsync()
        {
            // Unlike GetTeamWbpSettingsAsync, a null result is cached, and the null id then clears
            // MyCompanyContact.
            _cachedTeamWbpSettings = await _apiClient.TeamWbpSettings.GetAsync();
            await RefreshMyCompanyContactAsync(_cachedTeamWbpSettings?.MyCompanyContactId);
        }

        /// <summary>Save to server and update cache.</summary>
        public async Task UpdateTeamWbpSettingsAsync(TeamWbpSettings settings)
        {
            // The cache is replaced only if the update does not throw.
            await _apiClient.TeamWbpSettings.UpdateAsync(settings);
            _cachedTeamWbpSettings = settings;
            await RefreshMyCompanyContactAsync(settings?.MyCompanyContactId);
        }

        /// <summary>Update cache and debounce-save to server.</summary>
        public void UpdateTeamWbpSettings(TeamWbpSettings settings)
        {
            // The ids are compared case-insensitively: "abc" to "ABC", or null to null, skips the
            // refresh. Refresh errors are handled inside RefreshMyCompanyContactAsync.
            var previousId = _cachedTeamWbpSettings?.MyCompanyContactId;
            _cachedTeamWbpSettings = settings;
            _debouncedTeamSaveAction();

            // Reload My Company in the background only when the contact id changed.
            if (!string.Equals(previousId, settings?.MyCompanyContactId, StringComparison.OrdinalIgnoreCase))
                _ = RefreshMyCompanyContactAsync(settings?.MyCompanyContactId);
        }

        /// <summary>
        /// Same pattern as ExecuteDebouncedSave, applied to the team settings cache.
        /// </summary>
        private async void ExecuteDebouncedTeamSave()
        {
            try
            {
                if (_cachedTeamWbpSettings == null) return;
                await _apiClient.TeamWbpSettings.UpdateAsync(_cachedTeamWbpSettings);
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex);
            }
        }

        /// <summary>
        /// Set only by RefreshMyCompanyContactAsync and ReplaceMyCompanyContactIfCurrent.
        /// </summary>
        private Contact _cachedMyCompanyContact;

        /// <summary>
        /// Team contact matching <see cref="TeamWbpSettings.MyCompanyContactId"/>. Null when that
        /// setting is not configured or does not resolve to a contact.
        /// </summary>
        public Contact MyCompanyContact => _cachedMyCompanyContact;

        /// <summary>
        /// Replaces <see cref="MyCompanyContact"/> with the supplied contact, but <em>only</em> when
        /// the cached team settings already point at that contact's id.
        /// </summary>
        public void ReplaceMyCompanyContactIfCurrent(Contact contact)
        {
            // Contacts without an id are ignored. The id check is case-insensitive, so "ABC"
            // matches a cached "abc".
            if (contact == null || string.IsNullOrEmpty(contact.Id))
                return;
            if (!string.Equals(_cachedTeamWbpSettings?.MyCompanyContactId, contact.Id, StringComparison.OrdinalIgnoreCase))
                return;
            _cachedMyCompanyContact = contact;
        }

        /// <summary>
        /// An empty id clears the contact. Otherwise it fetches all contacts and finds one by
        /// case-insensitive id. No match logs an analysis event and caches null; a failure logs the
        /// exception and caches null.
        /// </summary>
        private async Task RefreshMyCompanyContactAsync(string contactId)
        {
            if (string.IsNullOrEmpty(contactId))
            {
                _cachedMyCompanyContact = null;
                return;
            }
            try
            {
                var list = await _apiClient.Contacts.GetAllContactsAsync();
                var match = list?.Find(c => string.Equals(c.Id, contactId, StringComparison.OrdinalIgnoreCase));
                if (match == null)
                    _errorLogger?.LogEventForAnalysis($"UserSettingsService: TeamWbpSettings.MyCompanyContactId '{contactId}' did not resolve to a Contact. Falling back to empty My:* header fields.");
                _cachedMyCompanyContact = match;
            }
            catch (Exception ex)
            {
                _errorLogger?.Catch(ex);
                _cachedMyCompanyContact = null;
            }
        }
    }
}
