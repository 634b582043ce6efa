using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Controls.Docking;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Docking;
using FendeVio.Modules.Main.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Main.Services;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class SettingsDockViewModel : BindableBase, IPaneModel, INavigationAware, IRegionManagerAware,IWindowManagerAware
    {
        #region Fields

        private readonly IUserSettingsService _userSettingsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private readonly IErrorLogger _errorLogger;
        private readonly IFontService _fontService;
        private readonly IEditorPermissionContext _editorPermissionContext;

        /// <summary>
        /// Guards re-entrancy: set while the selection is being restored programmatically.
        /// </summary>
        private bool _suppressProfileSelection;

        /// <summary>
        /// Last known roaming state. It carries both the saved profiles and the current
        /// working copy of the selected profile.
        /// </summary>
        private RoamingUserSettings _settings;

        /// <summary>
        /// Binding source for the selected profile. This is a working copy, not necessarily
        /// the same as the committed profile stored in roaming settings.
        /// </summary>
        private RoamingDrawingSettingsViewModel _drawingSettings;

        /// <summary>The profile shown and edited in the UI.</summary>
        private DrawingProfileOption _selectedProfile;

        private bool _addConfigurationMode;

        private bool _addTeamConfigurationMode;

        private bool _editConfigurationNameMode;
  
        private bool _inAddEditMode;

        private string _validationMessage;

        private bool _isDrawingSettingsDirty;

        private bool _expanderMisc;
        private bool _expanderFrame;
        private bool _expanderSelections;
        private bool _expanderGlass;
        private bool _expanderDimensions;
        private bool _expanderDisplayedText;
        private bool _expanderOperableWindows;

        // Feature-flag value mirrored from RoamingUserSettings.EditorSettings.
        private bool _enableBetaFeatures;

        // Commands created lazily.
        private DelegateCommand _resetDrawingSettingsCommand;

        private DelegateCommand _openEditorSettingsCommand;

        private DelegateCommand _restoreCommand;

        private DelegateCommand _personalCommitCommand;

        private DelegateCommand _updateTeamCommand;

        private DelegateCommand _addTeamCommand;

        private DelegateCommand<string> _addBuiltInCommand;

        private DelegateCommand _doneCommand;

        private DelegateCommand _deleteCommand;

        /// <summary>
        /// Full team-profile set, refreshed from the team config.
        /// Provides the TEAM section and the name set for team-aware save/rename/delete.
        /// </summary>
        private List<RoamingDrawingSettings> _teamProfiles = new List<RoamingDrawingSettings>();

        #endregion Fields

        #region Constructor

        public SettingsDockViewModel(IUserSettingsService userSettingsService, IEventAggregator eventAggregator, IMessageDialog messageDialog, IErrorLogger errorLogger, IFontService fontService, IEditorPermissionContext editorPermissionContext)
        {
            Position = DockState.DockedRight;
            _userSettingsService = userSettingsService;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
            _errorLogger = errorLogger;
            _fontService = fontService;
            _editorPermissionContext = editorPermissionContext;
        }

        #endregion Constructor

        #region Properties

        public string Header { get; set; } = "Layer Settings";

        /// <summary>Combined personal + team picker list with pinned built-in dividers.</summary>
        public System.Collections.ObjectModel.ObservableCollection<DrawingProfileOption> ProfileOptions { get; }
            = new System.Collections.ObjectModel.ObservableCollection<DrawingProfileOption>();

        public IWindowManager WindowManager { get; set; }

        public IRegionManager RegionManager { get; set; }

        public DockState Position { get; set; }

        public bool isInitializing { get; private set; }


        public RoamingUserSettings Settings
        {
            get { return _settings; }
            set { SetProperty(ref _settings, value); }
        }

        public RoamingDrawingSettingsViewModel DrawingSettings
        {
            get { return _drawingSettings; }
            set { SetProperty(ref _drawingSettings, value); }
        }

        /// <summary>
        /// The drawing profile currently shown in the working form. Selecting another entry
        /// loads that profile as the working copy.
        /// </summary>
        public DrawingProfileOption SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                // Divider rows come from DrawingProfileOption.Build as headers. Raising
                // PropertyChanged without storing the value makes the bound picker read back the
                // old selection.
                if (value?.IsDivider == true)
                {
                    // Dividers are never selectable; snap back to the previous selection.
                    RaisePropertyChanged(nameof(SelectedProfile));
                    return;
                }
                // While initializing or during SelectOption, the value is stored without loading a
                // profile. This branch runs before the null and same-profile checks, so a null can
                // be stored here but never through the user path below.
                if (isInitializing || _suppressProfileSelection)
                {
                    SetProperty(ref _selectedProfile, value);
                    return;
                }
                // Reselecting the same kind and name is ignored so that an existing dirty working
                // copy is not overwritten by a reload. Null from the picker is also ignored.
                if (value == null || ReferenceEquals(_selectedProfile, value) || SameProfile(_selectedProfile, value))
                    return;

                SetProperty(ref _selectedProfile, value);
                LoadSelectedProfile(value, redraw: true);
                RefreshCommitState();
            }
        }


        public bool AddConfigurationMode
        {
            get { return _addConfigurationMode; }
            set { SetProperty(ref _addConfigurationMode, value); }
        }

        public bool AddTeamConfigurationMode
        {
            get { return _addTeamConfigurationMode; }
            set { SetProperty(ref _addTeamConfigurationMode, value); }
        }

        public bool EditConfigurationNameMode
        {
            get { return _editConfigurationNameMode; }
            set { SetProperty(ref _editConfigurationNameMode, value); }
        }

        public bool InAddEditMode
        {
            get { return _inAddEditMode; }
            set { SetProperty(ref _inAddEditMode, value); }
        }

        [Required]
        [MinLength(1)]
        public string AddEditDrawingsSettingsName
        {
            get { return _addEditDrawingsSettingsName; }
            set { SetProperty(ref _addEditDrawingsSettingsName, value); }
        }
        private string _addEditDrawingsSettingsName = string.Empty;

        public string ValidationMessage
        {
            get { return _validationMessage; }
            set { SetProperty(ref _validationMessage, value); }
        }

        /// <summary>
        /// View-local filter text for the settings view. It stays out of roaming settings.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value ?? string.Empty); }
        }
        private string _searchText = string.Empty;

        public bool IsDrawingSettingsDirty
        {
            get { return _isDrawingSettingsDirty; }
            private set
            {
                if (SetProperty(ref _isDrawingSettingsDirty, value))
                    RefreshCommitState();
            }
        }

        #region Permission-gated state

        /// <summary>True when this user may create/rename/delete team profiles.</summary>
        public bool CanManageTeamSettings => _editorPermissionContext.CanManageTeamSettings;

        /// <summary>
        /// A profile can be renamed when it's a personal profile, OR a team profile the user may manage.
        /// </summary>
        public bool CanRenameSelectedProfile =>
            SelectedProfile != null && !SelectedProfile.IsDivider
            && (SelectedProfile.SourceKind == DrawingSettingsSourceKind.Personal || CanManageTeamSettings);

        /// <summary>
        /// Update (Team) is enabled only when the user is permitted AND the team is the saved source AND there are edits to
        /// persist.
        /// </summary>
        public bool CanUpdateTeam => CanManageTeamSettings && IsDrawingSettingsDirty
                                     && Settings != null
                                     && Settings.DrawingSettingsSourceKind == DrawingSettingsSourceKind.Team;

        /// <summary>Personal commit shows "Save as new" when the saved source is the team profile.</summary>
        public string PersonalCommitLabel => Settings != null && Settings.DrawingSettingsSourceKind == DrawingSettingsSourceKind.Team
            ? "Save as new" : "Update";

        /// <summary>Tooltip mirroring the label for the personal commit button.</summary>
        public string PersonalCommitToolTip => Settings != null && Settings.DrawingSettingsSourceKind == DrawingSettingsSourceKind.Team
            ? "Save these edits as a new personal profile. The team profile stays unchanged."
            : "Save these edits onto your personal profile.";

        public string UpdateTeamDisabledReason
        {
            get
            {
                if (!CanManageTeamSettings)
                    return "You don't have permission to edit team settings.";
                return null;
            }
        }

        /// <summary>
        /// Convenience for the UI to bind visibility/IsEnabled without
        /// re-checking for null/whitespace in XAML.
        /// </summary>
        public bool HasUpdateTeamDisabledReason => UpdateTeamDisabledReason != null;

        #endregion

        // Working-profile toggles (Miscellaneous/Frame/Selections/Glass/Dimensions/DisplayedText/OperableWindows).
        // Each write persists immediately to the roaming settings. Values seed in OnNavigatedTo before isInitializing
        // clears; the setter guards on isInitializing to ignore the assignment-from-source-of-truth step.
        public bool ExpanderMisc
        {
            get => _expanderMisc;
            set
            {
                SetProperty(ref _expanderMisc, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderMisc = value);
            }
        }

        public bool ExpanderFrame
        {
            get => _expanderFrame;
            set
            {
                SetProperty(ref _expanderFrame, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderFrame = value);
            }
        }

        public bool ExpanderSelections
        {
            get => _expanderSelections;
            set
            {
                SetProperty(ref _expanderSelections, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderSelections = value);
            }
        }

        public bool ExpanderGlass
        {
            get => _expanderGlass;
            set
            {
                SetProperty(ref _expanderGlass, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderGlass = value);
            }
        }

        public bool ExpanderDimensions
        {
            get => _expanderDimensions;
            set
            {
                SetProperty(ref _expanderDimensions, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderDimensions = value);
            }
        }

        public bool ExpanderDisplayedText
        {
            get => _expanderDisplayedText;
            set
            {
                SetProperty(ref _expanderDisplayedText, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderDisplayedText = value);
            }
        }

        public bool ExpanderOperableWindows
        {
            get => _expanderOperableWindows;
            set
            {
                SetProperty(ref _expanderOperableWindows, value);
                if (!isInitializing) PatchRoaming(s => s.ExpanderOperableWindows = value);
            }
        }

        // Mirrors RoamingUserSettings.EditorSettings.EnableBetaFeatures; refreshed from the roaming settings.
        public bool EnableBetaFeatures
        {
            get => _enableBetaFeatures;
            set => SetProperty(ref _enableBetaFeatures, value);
        }
        #endregion Properties

        #region Region Navigation Callback Functions

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <inheritdoc />
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Cleanup runs only for a null context. An ordinary region navigation away keeps both
            // subscriptions alive, and a later OnNavigatedTo subscribes the handlers again.
            if (navigationContext != null)
                return;

            _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Unsubscribe(DrawingSettingsUpdated);
            _eventAggregator.GetEvent<RoamingUserSettingsChangedEvent>().Unsubscribe(OnRoamingUserSettingsChangedEvent);
        }

        /// <inheritdoc />
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                _eventAggregator.GetEvent<DrawingSettingsChangedEvent>().Subscribe(DrawingSettingsUpdated);
                _eventAggregator.GetEvent<RoamingUserSettingsChangedEvent>().Subscribe(OnRoamingUserSettingsChangedEvent);
                // The flag is set after subscribing, so a RoamingUserSettingsChangedEvent that
                // arrives during the await also runs with the flag set. That handler clears it
                // when its own refresh ends, which can happen before the expander seeding below.
                isInitializing = true;

                await RefreshDrawingSettingsAsync();

                // These assignments run while isInitializing is true, so each setter updates its
                // field and raises change but skips PatchRoaming. Without the flag, seeding would
                // write every value straight back to roaming.
                ExpanderMisc = this.Settings.ExpanderMisc;
                ExpanderSelections = this.Settings.ExpanderSelections;
                ExpanderFrame = this.Settings.ExpanderFrame;
                ExpanderGlass = this.Settings.ExpanderGlass;
                ExpanderDimensions = this.Settings.ExpanderDimensions;
                ExpanderDisplayedText = this.Settings.ExpanderDisplayedText;
                ExpanderOperableWindows = this.Settings.ExpanderOperableWindows;

                // Because this line is not in a finally block, a failed refresh leaves
                // isInitializing true. After that, expander edits and drawing events are ignored
                // until a later refresh succeeds.
                isInitializing = false;

            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        #endregion Region Navigation Callback Functions

        #region DrawingSettings Functions

        public DelegateCommand ResetDrawingSettingsCommand => _resetDrawingSettingsCommand ?? (_resetDrawingSettingsCommand = new DelegateCommand(ResetDrawingSettingsToDefault));

        /// <summary>
        /// Resets the working profile to its built-in default values. This
        /// is a working-copy edit only (it marks the profile dirty); the
        /// committed profile is unchanged until the user presses Update.
        /// </summary>
        private void ResetDrawingSettingsToDefault()
        {
            try
            {
                if (DrawingSettings == null || Settings == null) return;
                if (!_messageDialog.Prompt(
                        "This action resets the working drawing settings to default values. The saved profile is unchanged until you update it.",
                        "Confirm Action"))
                {
                    return;
                }

                // The stored source name comes first. The working copy's own Name is only the
                // fallback when no pointer is recorded.
                string name = Settings.DrawingSettingsSourceName ?? DrawingSettings.Name;
                // Use a built-in default profile as the template, but keep the current profile's
                // name and source.
                RoamingDrawingSettings defaults;
                switch (name)
                {
                    case "Paper":
                        defaults = RoamingDrawingSettings.CreatePaperProfile();
                        break;
                    case "Proposal":
                        defaults = RoamingDrawingSettings.CreateProposalProfile();
                        break;
                    case "Doors":
                        defaults = RoamingDrawingSettings.CreateDoorProfile();
                        break;
                    // Names that are not built-in reset to a fresh RoamingDrawingSettings carrying
                    // this name. The values it starts with depend on that type's defaults.
                    default:
                        defaults = new RoamingDrawingSettings { Name = name };
                        break;
                }
                // The reset keeps the current source kind and name but marks the copy dirty. Only
                // Update or Update (Team) commits it, and Restore can undo it.
                ApplyWorkingCopy(defaults, Settings.DrawingSettingsSourceKind, name, isDirty: true, redraw: true);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        public DelegateCommand OpenEditorSettingsCommand => _openEditorSettingsCommand ?? (_openEditorSettingsCommand = new DelegateCommand(OpenEditorSettings));

        /// <summary>
        /// Opens the Editor Settings dialog ("EditorSettingsView").
        /// </summary>
        private void OpenEditorSettings()
        {
            try
            {
                WindowManager.ShowDialog("EditorSettingsView");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }
        #region Drawing Settings Configuration Commands

        public DelegateCommand RestoreCommand => _restoreCommand ?? (_restoreCommand = new DelegateCommand(Restore, () => IsDrawingSettingsDirty));

        /// <summary>
        /// Restore: discard working-copy edits back to the saved profile (reload from the
        /// persisted source profile).
        /// </summary>
        private void Restore()
        {
            try
            {
                if (!IsDrawingSettingsDirty || Settings == null) return;

                // The baseline is resolved by name from the cached sets: _teamProfiles for Team,
                // Settings for Personal. A team profile deleted elsewhere after the last refresh
                // cannot be found.
                RoamingDrawingSettings baseline = FindProfile(Settings.DrawingSettingsSourceKind, Settings.DrawingSettingsSourceName);
                if (baseline == null)
                {
                    _messageDialog.ShowMessage("The saved profile this was loaded from is no longer available.", "Cannot Restore");
                    return;
                }

                ApplyWorkingCopy(baseline, Settings.DrawingSettingsSourceKind, baseline.Name, isDirty: false, redraw: true);

                // ApplyWorkingCopy changes only the working copy. The picker is then re-synced
                // without triggering a second load.
                SelectOption(Settings.DrawingSettingsSourceKind, baseline.Name);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        public DelegateCommand PersonalCommitCommand => _personalCommitCommand ?? (_personalCommitCommand = new DelegateCommand(PersonalCommit, () => IsDrawingSettingsDirty));

        /// <summary>
        /// Commit edits onto a personal profile. If the saved source is a personal profile, the
        /// same profile is updated. If the saved source is a team profile, the edits are committed
        /// as a new personal profile so the team profile remains unchanged.
        /// </summary>
        private void PersonalCommit()
        {
            try
            {
                if (!IsDrawingSettingsDirty || Settings == null || DrawingSettings == null) return;

                // Committing a team profile from the personal path would overwrite team data.
                // Instead, add-personal mode opens and the user names a new profile through
                // Done_Click.
                if (Settings.DrawingSettingsSourceKind == DrawingSettingsSourceKind.Team)
                {
                    // Team → personal: prompt for a name and commit as a NEW personal profile.
                    BeginAddPersonal();
                    return;
                }

                string name = Settings.DrawingSettingsSourceName ?? DrawingSettings.Name;
                // The copy is deep so that the stored profile and ActiveDrawingSettings never
                // share objects with the live view model.
                RoamingDrawingSettings model = DrawingSettings.ToModel().DeepCopy();
                model.Name = name;

                PatchRoaming(s =>
                {
                    // ReplaceNamed adds the profile if its name is missing, so committing a source
                    // that was deleted meanwhile re-creates it rather than failing.
                    ReplaceNamed(s.DrawingSettingsConfigurations, model);
                    s.ActiveDrawingSettings = model.DeepCopy();
                    s.IsDrawingSettingsDirty = false;
                    s.DrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
                    s.DrawingSettingsSourceName = name;
                    // DrawingSettingsName is written together with the source pointer so that
                    // readers of that key see the same profile.
                    s.DrawingSettingsName = name; // legacy key
                });
                IsDrawingSettingsDirty = false;
                RebuildOptions();
                SelectOption(DrawingSettingsSourceKind.Personal, name);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        public DelegateCommand UpdateTeamCommand => _updateTeamCommand ?? (_updateTeamCommand = new DelegateCommand(UpdateTeam, () => CanUpdateTeam));

        /// <summary>
        /// Commit edits onto the team profile (the TEAM-only commit path).
        /// </summary>
        private async void UpdateTeam()
        {
            // Defense-in-depth: never save team settings without the permission.
            if (!CanManageTeamSettings) return;

            if (Settings == null || DrawingSettings == null) return;

            if (Settings.DrawingSettingsSourceKind != DrawingSettingsSourceKind.Team)
                return;

            string name = Settings.DrawingSettingsSourceName;
            if (string.IsNullOrWhiteSpace(name)) return;

            try
            {
                RoamingDrawingSettings model = DrawingSettings.ToModel().DeepCopy();
                model.Name = name;

                // The team set is re-read just before saving, so profiles added by others since
                // the last refresh are kept. Only the entry with this name is replaced or
                // appended.
                FendeVio.Models.TeamWbpSettings latest = await _userSettingsService.GetTeamWbpSettingsAsync();
                List<RoamingDrawingSettings> profiles = CopyProfiles(latest.DrawingSettingsConfigurations);
                ReplaceNamed(profiles, model);
                await _userSettingsService.SaveTeamDrawingConfigurationsAsync(profiles);
                // The saved list is cached as a copy, so later edits to `profiles` or `model`
                // cannot change _teamProfiles.
                _teamProfiles = CopyProfiles(profiles);

                // The committed team profile becomes the clean working copy.
                ApplyWorkingCopy(model, DrawingSettingsSourceKind.Team, name, isDirty: false, redraw: false);

                RebuildOptions();
                SelectOption(DrawingSettingsSourceKind.Team, name);
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }

        public DelegateCommand AddTeamCommand => _addTeamCommand ?? (_addTeamCommand = new DelegateCommand(BeginAddTeam, () => CanManageTeamSettings));

        public DelegateCommand<string> AddBuiltInCommand => _addBuiltInCommand ?? (_addBuiltInCommand = new DelegateCommand<string>(AddBuiltInProfile, CanAddBuiltIn));

        public DelegateCommand DoneCommand => _doneCommand ?? (_doneCommand = new DelegateCommand(Done_Click));

        private async void Done_Click()
        {
            try
            {
                ValidationMessage = null;
                // Names are trimmed before the length check and the uniqueness checks. For
                // example, "  Paper " is stored as "Paper" and collides with an existing "Paper".
                string name = AddEditDrawingsSettingsName?.Trim() ?? string.Empty;
                if (name.Length < 1)
                {
                    ValidationMessage = "Name must be at least 1 character long";
                    return;
                }

                if (AddTeamConfigurationMode)
                {
                    if (!CanManageTeamSettings) return;
                    // Uniqueness is checked against the cached team set. SaveNewTeamProfileAsync
                    // re-reads the team config but does not check again, so a duplicate created
                    // elsewhere in between is appended.
                    if (NameTaken(_teamProfiles, name, null))
                    {
                        ValidationMessage = "A setting with that name already exists.";
                        return;
                    }
                    await SaveNewTeamProfileAsync(name);
                }
                else if (AddConfigurationMode)
                {
                    // New PERSONAL profile seeded from the working copy.
                    if (NameTaken(Settings.DrawingSettingsConfigurations, name, null))
                    {
                        ValidationMessage = "A setting with that name already exists.";
                        return;
                    }
                    SaveNewPersonalProfile(name);
                }
                else if (EditConfigurationNameMode)
                {
                    // PERSONAL and manageable TEAM profiles can be renamed here.
                    await RenameSelectedProfileAsync(name);
                }

                // The rename path reports a collision through ValidationMessage instead of a
                // return value. Leaving add/edit mode only when the message is null keeps the name
                // box open for correction.
                if (ValidationMessage != null) return;

                ExitAddEditMode();
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }


        public DelegateCommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(DeleteDrawingSettingsConfig, CanDeleteProfile));

        /// <summary>
        /// The last personal profile can't be deleted;
        /// a Team profile can be deleted only by a permitted user.
        /// </summary>
        private bool CanDeleteProfile()
        {
            DrawingProfileOption sel = SelectedProfile;
            if (sel == null || sel.IsDivider) return false;
            if (sel.SourceKind == DrawingSettingsSourceKind.Team) return CanManageTeamSettings;
            // Deleting a personal profile needs at least two in the set, so the list never becomes
            // empty. A null Settings compares as false.
            return Settings?.DrawingSettingsConfigurations?.Count > 1;
        }

        private async void DeleteDrawingSettingsConfig()
        {
            try
            {
                DrawingProfileOption selected = SelectedProfile;
                if (selected == null || selected.IsDivider) return;
                if (selected.SourceKind == DrawingSettingsSourceKind.Team && !CanManageTeamSettings) return;
                if (selected.SourceKind == DrawingSettingsSourceKind.Personal && Settings.DrawingSettingsConfigurations.Count <= 1)
                {
                    _messageDialog.ShowMessage("You must have at least one personal drawing settings configuration.", "Cannot Delete");
                    return;
                }
                if (!_messageDialog.Prompt("Delete this drawing settings configuration?", "Confirm Delete")) return;

                // This is captured before deletion, because the removal clears the saved pointer
                // when it matches.
                bool wasSource = Settings.DrawingSettingsSourceKind == selected.SourceKind
                              && Settings.DrawingSettingsSourceName == selected.ProfileName;

                if (selected.SourceKind == DrawingSettingsSourceKind.Team)
                {
                    // TEAM-ONLY commit: remove from the team config.
                    FendeVio.Models.TeamWbpSettings team = await _userSettingsService.GetTeamWbpSettingsAsync();
                    List<RoamingDrawingSettings> teamProfiles = CopyProfiles(team.DrawingSettingsConfigurations);
                    // RemoveAll by name removes every duplicate with that name, not only the
                    // selected entry.
                    teamProfiles.RemoveAll(p => p.Name == selected.ProfileName);
                    await _userSettingsService.SaveTeamDrawingConfigurationsAsync(teamProfiles);
                    _teamProfiles = teamProfiles;

                    // The roaming pointer is cleared only when it named this team profile, so the
                    // next refresh falls back instead of pointing at a missing entry.
                    PatchRoaming(s => s.ClearSavedProfilePointerIfMatch(selected.SourceKind, selected.ProfileName));
                }
                else
                {
                    PatchRoaming(s =>
                    {
                        s.DrawingSettingsConfigurations.RemoveAll(p => p.Name == selected.ProfileName);
                        s.ClearSavedProfilePointerIfMatch(selected.SourceKind, selected.ProfileName);
                    });
                }

                RebuildOptions();

                // Only switch the working copy when the deleted profile was the active source
                // AND has no unsaved edits. If the active working copy is dirty, keep it intact
                // so those edits aren't silently lost. When it IS safe to switch, pick a sensible
                // default: "Default" if present, else the first non-divider entry.
                if (wasSource && !IsDrawingSettingsDirty)
                {
                    DrawingProfileOption fallback = FindOption(DrawingSettingsSourceKind.Personal, "Default")
                                                    ?? ProfileOptions.FirstOrDefault(o => !o.IsDivider);
                    if (fallback != null)
                    {
                        RoamingDrawingSettings target = FindProfile(fallback.SourceKind, fallback.ProfileName);
                        if (target != null)
                            ApplyWorkingCopy(target, fallback.SourceKind, fallback.ProfileName, false, redraw: true);
                        SelectOption(fallback.SourceKind, fallback.ProfileName);
                    }
                }
                else
                {
                    // After a cleared pointer this name is null, FindOption returns null, and the
                    // picker shows no selection.
                    SelectOption(Settings.DrawingSettingsSourceKind, Settings.DrawingSettingsSourceName);
                }
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }
        #endregion
        #endregion DrawingSettings Functions

        #region Public configuration actions (invoked from view code-behind)

        /// <summary>Enter Add (new PERSONAL profile) edit mode with a blank name.</summary>
        public void BeginAddPersonal()
        {
            // A second Begin* call while a name is being edited is ignored, so the active mode and
            // the text typed so far are kept.
            if (InAddEditMode) return;
            InAddEditMode = true;
            AddConfigurationMode = true;
            AddTeamConfigurationMode = false;
            EditConfigurationNameMode = false;
            AddEditDrawingsSettingsName = string.Empty;
            ValidationMessage = null;
        }

        /// <summary>Enter Add (new TEAM profile) edit mode; requires team-settings permission.</summary>
        public void BeginAddTeam()
        {
            if (!CanManageTeamSettings || InAddEditMode) return;
            InAddEditMode = true;
            AddTeamConfigurationMode = true;
            AddConfigurationMode = false;
            EditConfigurationNameMode = false;
            AddEditDrawingsSettingsName = string.Empty;
            ValidationMessage = null;
        }

        /// <summary>
        /// Enter Rename edit mode for the SELECTED profile, pre-filled with its current name. Works for a
        /// PERSONAL profile, or a TEAM profile when the user may manage team settings.
        /// </summary>
        public void BeginRename()
        {
            if (!CanRenameSelectedProfile || InAddEditMode || SelectedProfile == null) return;
            InAddEditMode = true;
            EditConfigurationNameMode = true;
            AddConfigurationMode = false;
            AddTeamConfigurationMode = false;
            // The box starts with the current name, so pressing Done unchanged reaches the
            // ordinal-equal check in RenameSelectedProfileAsync and renames nothing.
            AddEditDrawingsSettingsName = SelectedProfile.ProfileName;
            ValidationMessage = null;
        }

        /// <summary>Leave Add/Rename edit mode without committing.</summary>
        public void CancelAddEdit()
        {
            ExitAddEditMode();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Loads BOTH profile sets:
        ///   1. Personal set + roaming working copy (EnsureActiveDrawingSettings).
        ///   2. Team set via TeamWbpSettings.
        /// Then resolves the initial selection and seeds the working copy.
        /// </summary>
        private async Task RefreshDrawingSettingsAsync()
        {
            Settings = await _userSettingsService.GetRoamingUserSettings();
            // EnsureActiveDrawingSettings runs before GetDrawingSettings below, so the working
            // copy is seeded from whatever state that method leaves. Its exact effect is defined
            // outside this class.
            Settings.EnsureActiveDrawingSettings();

            // Seed the feature-flag mirror.
            EnableBetaFeatures = Settings.EditorSettings.EnableBetaFeatures;

            try
            {
                FendeVio.Models.TeamWbpSettings team = await _userSettingsService.GetTeamWbpSettingsAsync();
                _teamProfiles = CopyProfiles(team.DrawingSettingsConfigurations);
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
                // Fall back to the initialized team settings if the refresh failed.
                _teamProfiles = CopyProfiles(_userSettingsService.TeamWbpSettings?.DrawingSettingsConfigurations);
            }

            RebuildOptions();

            // The working copy is seeded before the selection is resolved. In that path
            // SelectOption only reflects the choice, so a dirty copy kept from roaming survives.
            LoadWorkingCopy(Settings.GetDrawingSettings());
            // Dirty state is read from the stored roaming flag, so unsaved edits carry across
            // sessions and refreshes.
            IsDrawingSettingsDirty = Settings.IsDrawingSettingsDirty;

            ResolveInitialSelection();
            RefreshCommitState();
        }

        /// <summary>
        /// Decision chain for initial selection & working-copy seeding:
        ///
        ///   1) Dirty working copy  → keep it; just reflect the saved source pointer
        ///      in the dropdown.
        ///
        ///   2) Clean + valid pointer → select that profile.
        ///
        ///   3) Clean + missing/invalid pointer → fall back to the "Default" profile
        ///      if present, otherwise the first non-divider entry, and update the
        ///      pointer to whatever was loaded.
        /// </summary>
        private void ResolveInitialSelection()
        {
            DrawingProfileOption selected = FindOption(Settings.DrawingSettingsSourceKind, Settings.DrawingSettingsSourceName);

            // A dirty copy with a dangling pointer is left untouched. The picker then falls
            // through to SelectOption with the old pointer and shows nothing rather than
            // discarding the edits.
            if (selected == null && !IsDrawingSettingsDirty)
            {
                // Fallback when the source pointer is invalid/missing.
                DrawingProfileOption fallback = FindOption(DrawingSettingsSourceKind.Personal, "Default")
                                                ?? ProfileOptions.FirstOrDefault(o => !o.IsDivider);
                if (fallback != null)
                {
                    RoamingDrawingSettings target = FindProfile(fallback.SourceKind, fallback.ProfileName);
                    if (target != null)
                    {
                        // Load the profile, persisting the corrected pointer.
                        ApplyWorkingCopy(target, fallback.SourceKind, fallback.ProfileName, isDirty: false, redraw: false);
                    }
                    selected = fallback;
                }
            }

            // Reflect the resolved source pointer in the dropdown WITHOUT triggering
            // the load path.
            SelectOption(selected?.SourceKind ?? Settings.DrawingSettingsSourceKind, selected?.ProfileName ?? Settings.DrawingSettingsSourceName);
        }

        /// <summary>Rebuilds the combined personal + team picker list with pinned dividers.</summary>
        private void RebuildOptions()
        {
            // Clearing and repopulating can make the bound picker push a null or changed selection
            // through the setter. Every caller follows with SelectOption to restore it.
            ProfileOptions.Clear();
            foreach (DrawingProfileOption option in DrawingProfileOption.Build(
                         Settings?.DrawingSettingsConfigurations, _teamProfiles))
                ProfileOptions.Add(option);
        }

        /// <summary>
        /// Loads the chosen profile as the working copy.
        /// </summary>
        private void LoadSelectedProfile(DrawingProfileOption option, bool redraw)
        {
            RoamingDrawingSettings profile = FindProfile(option.SourceKind, option.ProfileName);
            if (profile == null) return;
            ApplyWorkingCopy(profile, option.SourceKind, option.ProfileName, isDirty: false, redraw: redraw);
        }

        /// <summary>
        /// Replaces the working copy from a source, records the active source
        /// in roaming, and refreshes derived commit state.
        ///
        /// Dirty = working copy differs from its source. Switching to a clean profile,
        /// Restore, or commit clears it; a live edit marks it dirty.
        /// </summary>
        private void ApplyWorkingCopy(RoamingDrawingSettings source, DrawingSettingsSourceKind kind, string name, bool isDirty, bool redraw)
        {
            // The source is deep-copied so that edits to the working copy never change the stored
            // profile, in either the personal or the team set.
            RoamingDrawingSettings working = source.DeepCopy();
            // The name is forced to the pointer name, so the working copy's Name always matches
            // the source name recorded in roaming.
            working.Name = name;
            LoadWorkingCopy(working);

            // Record which saved profile/pointer is now driving the active working copy.
            _userSettingsService.SetActiveDrawingSettings(working, kind, name, isDirty);
            // Settings is re-read after the service write, so derived labels and CanUpdateTeam use
            // the new source kind. The old instance is kept when the service returns null.
            Settings = _userSettingsService.RoamingUserSettings ?? Settings;

            IsDrawingSettingsDirty = isDirty;

            // No redraw is published during initialization. The drawing is redrawn only on
            // user-driven switches, resets and restores.
            if (redraw && !isInitializing && DrawingSettings != null)
                _eventAggregator.GetEvent<DrawingSettingsChangedEvent>()
                    .Publish(new DrawingSettingsChangedEventArgs(DrawingSettings.ToModel(), true, false, false));
        }

        /// <summary>Replaces the working copy. Only the first seed creates the child VM; subsequent loads reuse it.</summary>
        private void LoadWorkingCopy(RoamingDrawingSettings source)
        {
            // The first load creates the child view model and later loads reuse it through
            // FromModel, so bindings to DrawingSettings keep one instance.
            if (_drawingSettings == null)
                DrawingSettings = new RoamingDrawingSettingsViewModel(_userSettingsService, _eventAggregator, source, _errorLogger, _fontService);
            else
                _drawingSettings.FromModel(source);
        }

        /// <summary>
        /// One roaming round-trip: read the live roaming settings, let the caller mutate, then write once.
        /// </summary>
        private void PatchRoaming(System.Action<RoamingUserSettings> mutate)
        {
            // Mutations apply to the service's live instance, not to the Settings snapshot. When
            // the service has no roaming settings loaded, the change is dropped silently.
            RoamingUserSettings settings = _userSettingsService.RoamingUserSettings;
            if (settings == null) return;
            mutate(settings);
            _userSettingsService.UpdateRoamingUserSettings(settings);
            Settings = _userSettingsService.RoamingUserSettings ?? settings;
        }

        #region Add / Save / Rename / Delete helpers

        /// <summary>Built-in add gate: only Default/Paper/Proposal may be created, and only if name is free in personal.</summary>
        private bool CanAddBuiltIn(string name)
        {
            // Default, Paper and Proposal are the only names accepted here. "Doors" is a reset
            // template in ResetDrawingSettingsToDefault but cannot be added through this command.
            if (name != "Default" && name != "Paper" && name != "Proposal")
                return false;
            return !NameTaken(Settings?.DrawingSettingsConfigurations, name, null);
        }

        /// <summary>
        /// Adds a built-in template PERSONAL profile (name is the template's own)
        /// and switches to it.
        /// </summary>
        private void AddBuiltInProfile(string name)
        {
            if (!CanAddBuiltIn(name) || Settings == null) return;

            // The built-in IS the whole profile; it carries its own name.
            RoamingDrawingSettings model = name switch
            {
                "Paper" => RoamingDrawingSettings.CreatePaperProfile(),
                "Proposal" => RoamingDrawingSettings.CreateProposalProfile(),
                _ => new RoamingDrawingSettings()
            };

            // The same model instance is stored in the personal set. ApplyWorkingCopy deep-copies
            // it, so later edits to the working copy do not change the stored entry.
            PatchRoaming(s => s.DrawingSettingsConfigurations.Add(model));
            RebuildOptions();
            ApplyWorkingCopy(model, DrawingSettingsSourceKind.Personal, model.Name, isDirty: false, redraw: true);
            SelectOption(DrawingSettingsSourceKind.Personal, model.Name);
        }

        /// <summary>
        /// Saves the working copy as a new PERSONAL profile and switches to it.
        /// </summary>
        private void SaveNewPersonalProfile(string name)
        {
            if (DrawingSettings == null) return;
            RoamingDrawingSettings model = DrawingSettings.ToModel().DeepCopy();
            model.Name = name;

            // Clean commit onto personal: source = (Personal, name), not dirty.
            PatchRoaming(s =>
            {
                s.DrawingSettingsConfigurations.Add(model);
                s.ActiveDrawingSettings = model.DeepCopy();
                s.IsDrawingSettingsDirty = false;
                s.DrawingSettingsSourceKind = DrawingSettingsSourceKind.Personal;
                s.DrawingSettingsSourceName = name;
                s.DrawingSettingsName = name; // legacy key
            });

            LoadWorkingCopy(model);
            IsDrawingSettingsDirty = false;
            RebuildOptions();
            SelectOption(DrawingSettingsSourceKind.Personal, name);
        }

        /// <summary>
        /// Saves the working copy as a NEW TEAM profile and switches to it.
        /// </summary>
        private async Task SaveNewTeamProfileAsync(string name)
        {
            if (DrawingSettings == null) return;
            RoamingDrawingSettings model = DrawingSettings.ToModel().DeepCopy();
            model.Name = name;

            FendeVio.Models.TeamWbpSettings latest = await _userSettingsService.GetTeamWbpSettingsAsync();
            List<RoamingDrawingSettings> profiles = CopyProfiles(latest.DrawingSettingsConfigurations);
            profiles.Add(model);
            await _userSettingsService.SaveTeamDrawingConfigurationsAsync(profiles);
            _teamProfiles = CopyProfiles(profiles);

            ApplyWorkingCopy(model, DrawingSettingsSourceKind.Team, name, isDirty: false, redraw: false);
            RebuildOptions();
            SelectOption(DrawingSettingsSourceKind.Team, name);
        }

        /// <summary>
        /// Renames the selected profile. A PERSONAL profile updates the personal set + its source
        /// pointer (if that profile was the saved source). A TEAM profile updates the team
        /// config + its pointer.
        /// </summary>
        private async Task RenameSelectedProfileAsync(string name)
        {
            DrawingProfileOption selected = SelectedProfile;
            if (selected == null) return;
            string oldName = selected.ProfileName;
            // The comparison is ordinal and case-sensitive, so changing only the case is a real
            // rename, for example "paper" to "Paper".
            if (string.Equals(oldName, name, StringComparison.Ordinal)) return;

            if (selected.SourceKind == DrawingSettingsSourceKind.Team)
            {
                // Team rename requires the user may manage team settings.
                if (!CanManageTeamSettings) return;
                // The collision check skips oldName, so a renamed profile never collides with
                // itself.
                if (NameTaken(_teamProfiles, name, oldName))
                {
                    ValidationMessage = "A setting with that name already exists.";
                    return;
                }

                FendeVio.Models.TeamWbpSettings team = await _userSettingsService.GetTeamWbpSettingsAsync();
                List<RoamingDrawingSettings> profiles = CopyProfiles(team.DrawingSettingsConfigurations);
                // Only the first match by name is renamed. Another entry with the same old name
                // would keep it.
                RoamingDrawingSettings target = profiles.FirstOrDefault(p => p.Name == oldName);
                if (target == null) return;
                target.Name = name;
                await _userSettingsService.SaveTeamDrawingConfigurationsAsync(profiles);
                _teamProfiles = profiles;

                // The pointer moves only if it named this team profile. Otherwise the roaming
                // settings are left unchanged.
                PatchRoaming(s => s.RenameDrawingProfilePointer(DrawingSettingsSourceKind.Team, oldName, name));
            }
            else
            {
                if (NameTaken(Settings.DrawingSettingsConfigurations, name, oldName))
                {
                    ValidationMessage = "A setting with that name already exists.";
                    return;
                }

                PatchRoaming(s =>
                {
                    RoamingDrawingSettings target = s.DrawingSettingsConfigurations.FirstOrDefault(p => p.Name == oldName);
                    if (target != null) target.Name = name;
                    s.RenameDrawingProfilePointer(DrawingSettingsSourceKind.Personal, oldName, name);
                });
            }

            // The working copy is renamed only when its Name matches oldName. Since
            // ApplyWorkingCopy sets that Name to the source name, this means the renamed profile
            // was the source.
            if (DrawingSettings != null && DrawingSettings.Name == oldName)
            {
                // Suppress a redraw: this is a naming-only change.
                DrawingSettings.SuspendHotReload = true;
                DrawingSettings.Name = name;
                // Without try/finally, an exception from the Name setter would leave hot reload
                // suspended.
                DrawingSettings.SuspendHotReload = false;
            }

            RebuildOptions();
            SelectOption(selected.SourceKind, name);
        }

        #region Picker selection helpers

        /// <summary>Selects the option matching the given kind + name (no-op load).</summary>
        private void SelectOption(DrawingSettingsSourceKind kind, string name)
        {
            // Raising _suppressProfileSelection makes the SelectedProfile setter store the option
            // without calling LoadSelectedProfile, so reflecting a selection never replaces the
            // working copy or clears the dirty flag. A null option (no match) is stored as well,
            // which leaves the picker empty.
            DrawingProfileOption option = FindOption(kind, name);
            _suppressProfileSelection = true;
            SelectedProfile = option;
            _suppressProfileSelection = false;
            RefreshCommitState();
        }

        /// <summary>Finds the picker option matching kind + name (never a divider).</summary>
        private DrawingProfileOption FindOption(DrawingSettingsSourceKind kind, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return ProfileOptions.FirstOrDefault(o => !o.IsDivider && o.SourceKind == kind && o.ProfileName == name);
        }

        /// <summary>Resolves the stored profile object for kind + name.</summary>
        private RoamingDrawingSettings FindProfile(DrawingSettingsSourceKind kind, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            List<RoamingDrawingSettings> set = kind == DrawingSettingsSourceKind.Team
                ? _teamProfiles
                : Settings?.DrawingSettingsConfigurations;
            return set?.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>True when two options reference the same profile (kind + name).</summary>
        private static bool SameProfile(DrawingProfileOption left, DrawingProfileOption right)
        {
            // Only left is checked for null. The setter guards against a null right before calling
            // this.
            return left != null && !left.IsDivider && left.SourceKind == right.SourceKind && left.ProfileName == right.ProfileName;
        }

        /// <summary>Name collision in a profile collection, ignoring an optional name (the one being renamed).</summary>
        private static bool NameTaken(IEnumerable<RoamingDrawingSettings> profiles, string name, string except)
        {
            if (profiles == null) return false;
            // Names are compared with ordinal, case-sensitive equality, so "paper" and "Paper" can
            // coexist. A null `except` excludes nothing unless some profile's Name is null.
            return profiles.Any(p => p.Name == name && p.Name != except);
        }

        /// <summary>Replaces the profile whose Name matches (or appends it).</summary>
        private static void ReplaceNamed(List<RoamingDrawingSettings> profiles, RoamingDrawingSettings model)
        {
            int idx = profiles.FindIndex(p => p.Name == model.Name);
            // The stored element is replaced, not merged. Passing a copy keeps the caller's model
            // separate from the list.
            if (idx >= 0) profiles[idx] = model; else profiles.Add(model);
        }

        private static List<RoamingDrawingSettings> CopyProfiles(IEnumerable<RoamingDrawingSettings> profiles)
        {
            // A null source gives an empty list, so callers never see null. Every element is
            // deep-copied, so the cache and the service's objects never share profiles.
            return profiles?.Select(p => p.DeepCopy()).ToList() ?? new List<RoamingDrawingSettings>();
        }


        #endregion

        private void ExitAddEditMode()
        {
            AddConfigurationMode = false;
            AddTeamConfigurationMode = false;
            EditConfigurationNameMode = false;
            InAddEditMode = false;
            ValidationMessage = null;
        }



        #endregion

        /// <summary>
        /// Re-evaluates command CanExecute + commit-related properties.
        /// Called on dirty-state change AND on saved-source pointer change.
        /// </summary>
        private void RefreshCommitState()
        {
            RaisePropertyChanged(nameof(PersonalCommitLabel));
            RaisePropertyChanged(nameof(PersonalCommitToolTip));
            RaisePropertyChanged(nameof(CanUpdateTeam));
            RaisePropertyChanged(nameof(CanRenameSelectedProfile));
            // CanManageTeamSettings is a pass-through to the permission context, so it is
            // re-raised here in case that context changes. AddTeamCommand is refreshed below for
            // the same reason.
            RaisePropertyChanged(nameof(CanManageTeamSettings));
            _personalCommitCommand?.RaiseCanExecuteChanged();
            _restoreCommand?.RaiseCanExecuteChanged();
            _updateTeamCommand?.RaiseCanExecuteChanged();
            _addTeamCommand?.RaiseCanExecuteChanged();
            _addBuiltInCommand?.RaiseCanExecuteChanged();
            _deleteCommand?.RaiseCanExecuteChanged();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Drawing events that mark the settings as custom make the current working copy dirty.
        /// </summary>
        private void DrawingSettingsUpdated(DrawingSettingsChangedEventArgs obj)
        {
            try
            {
                if (isInitializing) return;
                // Only events flagged MarksCustom count as edits. Redraws published by this class
                // use the flags in ApplyWorkingCopy, and those determine whether loading a profile
                // dirties it.
                if (!obj.MarksCustom) return;
                // The setter re-raises commit state only when the value flips. Repeated edits
                // cause no extra refreshes.
                IsDrawingSettingsDirty = true;
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Re-reads profile data when the roaming user settings change.
        /// </summary>
        private async void OnRoamingUserSettingsChangedEvent()
        {
            try
            {
                isInitializing = true;
                await RefreshDrawingSettingsAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
            finally
            {
                isInitializing = false;
            }
        }

        #endregion
    }
}
