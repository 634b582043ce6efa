/*
 * Backs the cover page editing screen for the active job. When navigated to, it takes the job from
 * the app service and starts a background download of cover page and title block drawings into the
 * Documents folder. It then builds the editable profile from the job's saved profile, the user's
 * default template or a blank one, and loads the team's shared profile list. The editable profile
 * is paired with a deep-copied snapshot of the last saved state, which saving refreshes and which
 * resets and the leave-page check compare against. Shared profiles live in a cached team settings
 * object that create, update and delete edit in place, write back through the user settings
 * service and then reload, which also rebuilds the three profile context menus.
 */
using Prism.Mvvm;
using Prism.Events;
using Prism.Commands;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Collections.ObjectModel;
using ToastNotifications;
using System.Collections.Generic;
using ToastNotifications.Messages;
using CalvaVex.MVVM.Dialogs;
using CalvaVex.MVVM.IO;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Extensions;
using System;
using FendeVio.Modules.Main.UI.Editor.Explorer;
using System.Linq;
using System.Threading.Tasks;
using Prism.Regions;
using FendeVio.UI.Common.UI;
using FendeVio.Data.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;

namespace FendeVio.UI.Main.UI.CoverPage
{
    /// <summary>
    /// Implements INavigationAware so Prism calls OnNavigatedTo and OnNavigatedFrom around this
    /// view, and IToasterAware so the notifiers can be assigned from outside; they start null, so
    /// most toast calls use the null-conditional operator.
    /// </summary>
    public class CoverPageViewModel : BindableBase, INavigationAware, IToasterAware
    {
        /// <summary>
        /// Starts empty so that building the context menus before the first load simply produces
        /// empty menus.
        /// </summary>
        private ObservableCollection<CoverPageProfile> _coverPageProfiles = [];

        public readonly IUserSettingsService UserSettingsService;
        private readonly IAppService _appService;
        private readonly IMessageDialog _messageDialog;
        public readonly IFileService FileService;
        private readonly IApiClient _apiClient;
        public readonly IErrorLogger ErrorLogger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// Holds the team settings from the last LoadCoverPageProfilesAsync. Profile create, update
        /// and delete mutate this object in place and then write it back, and it stays null until
        /// the first load succeeds, in which case those edits return without saving.
        /// </summary>
        private TeamWbpSettings? _cachedTeamWbpSettings;

        public CoverPageViewModel(
            IAppService appService,
            IMessageDialog messageDialog,
            IUserSettingsService userSettingsService,
            IFileService fileService,
            IApiClient apiClient,
            IErrorLogger errorLogger,
            IEventAggregator eventAggregator,
            IEditorPermissionContext editorPermissionContext)
        {
            _appService = appService;
            _messageDialog = messageDialog;
            UserSettingsService = userSettingsService;
            FileService= fileService;
            _apiClient = apiClient;
            ErrorLogger = errorLogger;
            _eventAggregator = eventAggregator;
            _editorPermissionContext = editorPermissionContext;
            // Permission changes for the active job re-raise the save state through
            // OnActiveJobPermissionChanged.
            _editorPermissionContext.ActiveJobChanged += OnActiveJobPermissionChanged;
        }

        public Notifier? Toaster { get; set; }=null;

        /// <summary>
        /// QuickToaster carries every message this class shows; the other two notifiers are only
        /// stored here.
        /// </summary>
        public Notifier? QuickToaster { get; set; } = null;

        public Notifier? ToasterQuickTip { get; set; } = null;

        private Job? _job;
        /// <summary>
        /// Refresh is called after attribute edits and ReloadEntities after a template or profile
        /// swap; every call tolerates a null proxy.
        /// </summary>
        public ICoverPageDesignerProxy? CoverPageDesignerProxy { get; internal set; }

        public Job? Job
        {
            get => _job;
            set => SetProperty(ref _job, value);
        }

        private CoverPageProfileViewModel? _jobCoverPageProfile;

        /// <summary>
        /// Snapshot of the profile as last loaded or saved, compared against by ResetListItem and
        /// OnNavigatedFrom.
        /// </summary>
        private CoverPageProfileViewModel? _unalteredJobCoverPageProfile;

        private bool _isTemplateSelectionMode = false;

        public CoverPageProfileViewModel? JobCoverPageProfile
        {
            get => _jobCoverPageProfile;
            set => SetProperty(ref _jobCoverPageProfile, value);
        }
        public CoverPageProfileViewModel? ResetStateJobCoverPageProfile
        {
            get => _unalteredJobCoverPageProfile;
            set => SetProperty(ref _unalteredJobCoverPageProfile, value);
        }

        public bool IsTemplateSelectionMode
        {
            get => _isTemplateSelectionMode;
            set
            {
                // SetProperty returns true only on a real change, so CanSaveJobCoverPage is
                // re-announced only then, which the save command observes.
                if (SetProperty(ref _isTemplateSelectionMode, value))
                {
                    RaisePropertyChanged(nameof(CanSaveJobCoverPage));
                }
            }
        }

        private bool _showAnchors = false;
        public bool ShowAnchors
        {
            get => _showAnchors;
            set
            {
                // The designer is refreshed on every assignment, even when the value is unchanged,
                // so the anchor display is redrawn either way.
                SetProperty(ref _showAnchors, value);
                CoverPageDesignerProxy?.Refresh();
            }
        }
        
        private bool _expandPageSetup = false;
        public bool ExpandPageSetup
        {
            get => _expandPageSetup;
            set => SetProperty(ref _expandPageSetup, value);
        }

        public ObservableCollection<CoverPageProfile> CoverPageProfiles
        {
            get => _coverPageProfiles; 
            set => SetProperty(ref _coverPageProfiles, value);
        }


        private string? _coverPageTemplateFilePath;
        public string? CoverPageTemplateFilePath
        {
            get => _coverPageTemplateFilePath;
            set => SetProperty(ref _coverPageTemplateFilePath, value);
        }

        private List<MenuItemViewModel>? _cCPContextMenuItems;
        private List<MenuItemViewModel>? _defaultCCPContextMenuItems;
        private List<MenuItemViewModel>? _deleteCPContextMenuItems;
        /// <summary>
        /// Built by LoadProfilesContextMenu: one entry per named profile, wired to
        /// ChangeProfileCommand.
        /// </summary>
        public List<MenuItemViewModel>? CPPContextMenuItems
        {
            get => _cCPContextMenuItems;
            set => SetProperty(ref _cCPContextMenuItems, value);
        }
        /// <summary>
        /// Same profile names as the change menu, wired to SetNewJobDefaultProfileCommand.
        /// </summary>
        public List<MenuItemViewModel>? DefaultCCPContextMenuItems
        {
            get => _defaultCCPContextMenuItems;
            set => SetProperty(ref _defaultCCPContextMenuItems, value);
        }
        /// <summary>
        /// Same profile names again, wired to DeleteProfileCommand.
        /// </summary>
        public List<MenuItemViewModel>? DeleteCPContextMenuItems
        {
            get => _deleteCPContextMenuItems;
            set => SetProperty(ref _deleteCPContextMenuItems, value);
        }

        DelegateCommand<string>? _deleteListItem;
        public DelegateCommand<string> DeleteListItemCommand
        {
            // Created on first access and reused, so bindings see a single command instance.
            get => _deleteListItem ??= new DelegateCommand<string>(DeleteListItem);
        }
        private void DeleteListItem(string title)
        {
            try
            {
                // Removes every attribute whose BaseAnchor equals the argument, so duplicates go
                // together; a null profile throws and ends in the error toast.
                JobCoverPageProfile!.Attributes.RemoveAll(i => i.BaseAnchor == title);
                CoverPageDesignerProxy?.Refresh();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error deleting list item\r\n" + ex.Message);
            }
        }

        private DelegateCommand<string>? _resetListItem;
        public DelegateCommand<string> ResetListItemCommand
        {
            get => _resetListItem ??= new DelegateCommand<string>(ResetListItem);
        }
        private void ResetListItem(string? anchor)
        {
            try
            {
                // Only the first attribute with this anchor is reset; no match does nothing and
                // skips the prompt.
                var item = JobCoverPageProfile!.Attributes.FirstOrDefault(i => i.BaseAnchor == anchor);
                if (item == null) return;

                // Generated attributes are rebuilt from the job, while user-entered ones are
                // restored from the snapshot.
                if (item.IsGeneratedAttribute)
                {
                    if (!_messageDialog.Prompt("Regenerate " + anchor + "?", "Confirm Reset")) return;
                    item.SetDefaultProperties(Job, true);
                }
                else
                {
                    if (!_messageDialog.Prompt("Resetting will remove any unsaved changes?", "Confirm Reset")) return;
                    // Title and Body come from the snapshot's first attribute with the same
                    // anchor; if the snapshot has no such attribute, both become null.
                    item.Title = ResetStateJobCoverPageProfile!.Attributes.FirstOrDefault(i => i.BaseAnchor == anchor)?.Title;
                    item.Body = ResetStateJobCoverPageProfile!.Attributes.FirstOrDefault(i => i.BaseAnchor == anchor)?.Body;
                }
                CoverPageDesignerProxy?.Refresh();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error resetting list item\r\n" + ex.Message);
            }
        }

        #region Team Settings Permission Properties
        /// <summary>
        /// Read from the permission context on each access rather than cached, so the tooltips
        /// below follow the current permission.
        /// </summary>
        public bool CanManageTeamSettings => _editorPermissionContext.CanManageTeamSettings;

        public string SaveAsNewProfileToolTip => !CanManageTeamSettings
            ? "You don't have permission to edit team settings."
            : "Save the current jobs non job generated fields as a cover page profile template that can be used in other jobs.";

        public string UpdateProfileToolTip => !CanManageTeamSettings
            ? "You don't have permission to edit team settings."
            : "Save the current jobs non job generated fields to the cover page profile template it was derived from.";

        public string DeleteProfileToolTip => !CanManageTeamSettings
            ? "You don't have permission to edit team settings."
            : "Deleting a profile cannot be undone";

        public string DefaultProfileToolTip => !CanManageTeamSettings
            ? "You don't have permission to edit team settings."
            : "Set a cover page profile to use when opening up a job that does not yet have a cover page.";
        #endregion

        #region Job Edit Permission Properties
        /// <summary>
        /// Saving is blocked while no template is chosen, since template selection mode means the
        /// job should take a profile or template first.
        /// </summary>
        public bool CanSaveJobCoverPage => !IsTemplateSelectionMode && _editorPermissionContext.CanEditActiveJob;

        public string SaveJobToolTip => !_editorPermissionContext.CanEditActiveJob
            ? "You don't have permission to edit this job."
            : "Save Job Cover Page";
        #endregion

        bool CanSaveCheck()
        {
            if (!CanSaveJobCoverPage) return false; // Don't save an existing job coverpage when you want to use a profile instead.
            // A null profile cannot be converted to a model, so saving is refused.
            if (JobCoverPageProfile is null) return false;
            if (JobCoverPageProfile.CoverPageTemplateBytes == null) return false; // A template needs to be selected before saving.
            return true;
        }

        DelegateCommand? _saveCommand;
        /// <summary>
        /// ObservesProperty makes the command re-query CanSaveCheck whenever either property raises
        /// PropertyChanged; permission changes also call RaiseCanExecuteChanged directly.
        /// </summary>
        public DelegateCommand SaveJobProfileCommand =>
            _saveCommand ??= new DelegateCommand(SaveJob, CanSaveCheck)
            .ObservesProperty(() => IsTemplateSelectionMode)
            .ObservesProperty(() => CanSaveJobCoverPage);
        private void SaveJob()
        {
            // Rechecked because SaveJob is also called directly from OnNavigatedFrom, which
            // bypasses the command's can-execute test.
            if (!CanSaveCheck()) return;

            try
            {
                // The view model is converted to a model and the whole job is sent through the job
                // patch client.
                Job!.CoverPageProfile = JobCoverPageProfile!.ToModel();
                _apiClient.JobPatchClient.UpdateJob(Job);
                QuickToaster?.ShowSuccess("Job Cover Page Saved");
                // The snapshot is refreshed only after UpdateJob returns without throwing, so a
                // failed save still counts as unsaved when leaving the page.
                ResetStateJobCoverPageProfile = JobCoverPageProfile.DeepCopy();
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error saving job\r\n" + ex.Message);
            }
        }


        DelegateCommand? _updateCommand;
        /// <summary>
        /// The can-execute lambda reads the permission each time the command is queried.
        /// </summary>
        public DelegateCommand UpdateProfileCommand =>
            _updateCommand ??= new DelegateCommand(UpdateProfile, () => CanManageTeamSettings);
        /// <summary>
        /// As an async void command handler, it must catch everything itself; exceptions from the
        /// awaited _updateProfile land in this catch.
        /// </summary>
        private async void UpdateProfile()
        {
            if (!CanManageTeamSettings) return;

            try
            {
                // An unnamed profile skips the confirmation, because _updateProfile then falls
                // through to the create-profile prompt.
                if (!string.IsNullOrEmpty(JobCoverPageProfile!.Name))
                    if (!_messageDialog.Prompt($"Update cover page profile '{JobCoverPageProfile!.Name}'?", "Confirm Update")) return;

                await _updateProfile();
            }
            catch (Exception ex)
            {
                QuickToaster!.ShowError("Error updating profile\r\n" + ex.Message);
            }
        }
        private async Task _updateProfile()
        {
            if (!CanManageTeamSettings) return;

            // A named profile overwrites the team profile of the same name; a null or empty name
            // creates a new one instead.
            if (JobCoverPageProfile!.Name is not null && JobCoverPageProfile!.Name != string.Empty)
            {
                // Without loaded team settings there is nothing to update, so it returns silently.
                if (_cachedTeamWbpSettings is null) return;
                if (_cachedTeamWbpSettings.CoverPageProfiles == null) _cachedTeamWbpSettings.CoverPageProfiles = [];
                // Names match after trimming and lowercasing, so " Site Plan" updates "site plan";
                // First throws InvalidOperationException when no team profile matches, which
                // UpdateProfile shows as an error toast.
                var item = _cachedTeamWbpSettings.CoverPageProfiles.First(c => c.Name?.Trim().ToLower() == JobCoverPageProfile!.Name.Trim()!.ToLower());
                var index = _cachedTeamWbpSettings.CoverPageProfiles.IndexOf(item);

                // As when saving over a profile through the name prompt, job-specific attributes
                // are left out of the shared profile.
                var userAttributes = JobCoverPageProfile.Attributes.Where(a => !CoverPageProfileViewModel.JobSpecificAttributes.Contains(a.BaseAnchor)).Select(a => a.ToModel()).ToList();
                // Replacing at the same index keeps the shared list's order.
                _cachedTeamWbpSettings.CoverPageProfiles[index] = JobCoverPageProfile.ToModel(userAttributes);
                await UserSettingsService.UpdateTeamWbpSettingsAsync(_cachedTeamWbpSettings);
                // Reloading replaces the cache from the service and rebuilds the displayed list
                // and menus.
                await LoadCoverPageProfilesAsync();
                QuickToaster?.ShowSuccess("Cover page profile updated.\r\n" + JobCoverPageProfile.Name);
            }
            else
            {
                await _saveAsNewProfile();
            }
        }
        DelegateCommand? _saveNewProfileCommand;
        public DelegateCommand SaveAsNewProfileCommand =>
            _saveNewProfileCommand ??= new DelegateCommand(SaveAsNewProfile, () => CanManageTeamSettings);
        private async void SaveAsNewProfile()
        {
            if (!CanManageTeamSettings) return;

            try
            {
                await _saveAsNewProfile();
            }
            catch (Exception ex)
            {
                QuickToaster!.ShowError("Error saving new profile\r\n" + ex.Message);
            }
        }
        /// <summary>
        /// When ifNewSaveAsDefault is true, a newly added profile also becomes the user's default
        /// for new jobs; the overwrite branch ignores it.
        /// </summary>
        private async Task _saveAsNewProfile(bool ifNewSaveAsDefault = false)
        {
            if (!CanManageTeamSettings) return;

            bool done = false;

            Dictionary<string, string> responses = new();

            string? validationErrorMessage = null;

            // A profile needs a base drawing, so creation is refused until a template has been
            // chosen.
            if (JobCoverPageProfile!.CoverPageTemplateBytes == null)
            {
                QuickToaster!.ShowInformation("Please select a template as a base for your cover page profile first.");
                return;
            }

            // Reopens the name dialog, showing the last validation message, until a profile is
            // saved or the dialog is cancelled; declining an overwrite loops again without a
            // message.
            while (!done)
            {
                responses = _messageDialog.InputModal("Create Profile", new() { { "Profile Name", null } }, "Create Profile", validationErrorMessage);
                if (responses == null) return;
                // The key is the same label passed to InputModal above.
                var name = responses["Profile Name"];

                // Only an empty name is rejected here; a whitespace-only name passes this length
                // check.
                if (name.Length < 1)
                {
                    validationErrorMessage = $"Cover page profile name must be at least one characters long.";
                }
                else
                {
                    if (_cachedTeamWbpSettings is null) return;
                    if (_cachedTeamWbpSettings.CoverPageProfiles == null)
                        _cachedTeamWbpSettings.CoverPageProfiles = [];

                    // Duplicates are checked against a copy of the displayed list, while the
                    // overwrite below looks the profile up in the cache with the same trimmed,
                    // case-insensitive rule.
                    if (!IsItValid([.. CoverPageProfiles], name))
                    {
                        if (_messageDialog.PromptModal(new PromptModalRequest(
                            title: "Profile With This Name Already Exists",
                            body: "That name is already in use.\r\n\r\nSave over that the existing profile?",
                            primaryButtonText: "Yes")) != ModalReturn.Primary) continue;
                        // The job profile takes the name only after the user agrees to overwrite.
                        JobCoverPageProfile.Name = name;
                        var item = _cachedTeamWbpSettings.CoverPageProfiles.First(c => c.Name?.Trim().ToLower() == name.Trim()!.ToLower());
                        var index = _cachedTeamWbpSettings.CoverPageProfiles.IndexOf(item);
                        var userAttributes = JobCoverPageProfile.Attributes.Where(a => !CoverPageProfileViewModel.JobSpecificAttributes.Contains(a.BaseAnchor)).Select(a => a.ToModel()).ToList();
                        var updatedProfile = JobCoverPageProfile.ToModel(userAttributes);
                        _cachedTeamWbpSettings.CoverPageProfiles[index] = updatedProfile;
                        var roamingSettings = UserSettingsService.RoamingUserSettings;
                        // If the overwritten profile is the user's default (exact name match), the
                        // default is swapped for the new content so new jobs pick up the update.
                        if (roamingSettings?.CoverPageSettings?.DefaultCoverPage?.Name == name)
                        {
                            roamingSettings.CoverPageSettings.DefaultCoverPage = updatedProfile;
                            UserSettingsService.UpdateRoamingUserSettings(roamingSettings);
                        }
                        await UserSettingsService.UpdateTeamWbpSettingsAsync(_cachedTeamWbpSettings);
                        await LoadCoverPageProfilesAsync();
                        done = true;
                        QuickToaster?.ShowSuccess("Cover page profile updated.\r\n" + JobCoverPageProfile.Name);
                    }
                    else
                    {
                        JobCoverPageProfile.Name = name;

                        var attributesToSave = JobCoverPageProfile.Attributes
                            .Where(a => !CoverPageProfileViewModel.JobSpecificAttributes.Contains(a.BaseAnchor))
                            .Select(a => a.ToModel())
                            .ToList();

                        var profileToSave = JobCoverPageProfile.ToModel(attributesToSave);
                        // New profiles are appended to the end of the shared list.
                        _cachedTeamWbpSettings.CoverPageProfiles.Add(profileToSave);

                        // Save as new default cover page for new jobs if desired
                        if (ifNewSaveAsDefault)
                        {
                            var roamingSettings = UserSettingsService.RoamingUserSettings;
                            if (roamingSettings != null)
                            {
                                if (roamingSettings.CoverPageSettings == null)
                                    roamingSettings.CoverPageSettings = new();
                                roamingSettings.CoverPageSettings.DefaultCoverPage = profileToSave;
                                UserSettingsService.UpdateRoamingUserSettings(roamingSettings);
                            }
                        }

                        await UserSettingsService.UpdateTeamWbpSettingsAsync(_cachedTeamWbpSettings);
                        await LoadCoverPageProfilesAsync();
                        done = true;
                        QuickToaster?.ShowSuccess("Cover page profile added.\r\n" + JobCoverPageProfile.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the name is unchanged from originalName or matches no existing profile
        /// after trimming and lowercasing. Example: with a profile named " Site Plan ",
        /// IsItValid(list, "site plan") returns false, and IsItValid(list, "Site Plan", "Site
        /// Plan") returns true before any comparison. An empty list always yields true.
        /// </summary>
        public static bool IsItValid(List<CoverPageProfile> coverPageProfiles, string name, string? originalName = null)
        {
            if (name == originalName) return true;

            foreach (var profile in coverPageProfiles)
            {
                if (profile.Name?.Trim().ToLower() == name.Trim().ToLower())
                {
                    return false;
                }
            }
            return true;
        }
        DelegateCommand<string>? _setNewJobDefaultProfileCommand;
        public DelegateCommand<string> SetNewJobDefaultProfileCommand =>
            _setNewJobDefaultProfileCommand ??= new DelegateCommand<string>(SetNewJobDefaultProfile, _ => CanManageTeamSettings);
        /// <summary>
        /// The argument carries the profile name from the default-profile context menu.
        /// </summary>
        private void SetNewJobDefaultProfile(string anchor)
        {
            if (!CanManageTeamSettings) return;
            if (anchor is null) return;
            var roamingSettings = UserSettingsService.RoamingUserSettings;
            if (roamingSettings is null) return;
            if (roamingSettings.CoverPageSettings == null)
                roamingSettings.CoverPageSettings = new();

            // Exact, case-sensitive match against the displayed list.
            var coverPageProfile = CoverPageProfiles.FirstOrDefault(p => p.Name == anchor);
            if (coverPageProfile is null)
            {
                QuickToaster?.ShowError("Unable to set default profile. Profile not found.");
                return;
            }
            // The whole profile object is stored as the default, not just its name.
            roamingSettings.CoverPageSettings.DefaultCoverPage = coverPageProfile;
            UserSettingsService.UpdateRoamingUserSettings(roamingSettings);

            QuickToaster?.ShowSuccess(anchor + " is now the default cover page for new jobs.");
        }

        DelegateCommand? __browseForCoverPageTemplateCommand;
        public DelegateCommand BrowseForCoverPageTemplateCommand =>
            __browseForCoverPageTemplateCommand ??= new DelegateCommand(BrowseForCoverPageTemplate);
        public void BrowseForCoverPageTemplate()
        {
            try
            {
                // Marks that a template is being applied while the profile is rebuilt below.
                IsIntilizing = true;

                // Browsing starts in the same Documents subfolder that DownloadCoverPages fills,
                // created if missing so the dialog can open there.
                string defaultDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"FendeVio\16\Cover Pages");
                if (!Directory.Exists(defaultDirectory))
                    Directory.CreateDirectory(defaultDirectory);

                // A cancelled dialog or a missing file service gives a null path, which
                // File.Exists rejects, so the method returns with nothing changed.
                CoverPageTemplateFilePath = FileService?.OpenFileDialog("CAD Files|*.dxf;*.dwg", defaultDirectory);

                if (File.Exists(CoverPageTemplateFilePath))
                {
                    var extension = Path.GetExtension(CoverPageTemplateFilePath);
                    // The dialog filter can be bypassed by typing a name, so the extension is
                    // checked again here, ignoring case.
                    if (!extension.Equals(".dwg", StringComparison.OrdinalIgnoreCase) &&
                        !extension.Equals(".dxf", StringComparison.OrdinalIgnoreCase))
                    {
                        _messageDialog.ShowMessage("unable to add Cover Page Template\r\nfile extension isn't dwg or dxf.");
                        return;
                    }
                }
                else
                    return;
                // Width, height and orientation come back nullable and are applied only where
                // present.
                var (width, height, isPortrait) = ExtractDimensions(CoverPageTemplateFilePath);

                // Paper sizes are matched by string form: a width of 11 becomes "11" and must
                // equal WidthInInches exactly; a null dimension becomes an empty string.
                var paperSize = JobCoverPageProfile.PaperSizes.FirstOrDefault(ps =>
                    ps.HeightInInches == height.ToString() &&
                    ps.WidthInInches == width.ToString());

                // With no matching paper size, the current selection is kept.
                if (paperSize != null)
                {
                    JobCoverPageProfile.SelectedPaperSize = paperSize;
                }

                // A null orientation leaves the current orientation unchanged.
                if (isPortrait != null)
                {
                    JobCoverPageProfile.Orientation = isPortrait is true ? Models.PaperOrientations.Portrait : Models.PaperOrientations.Landscape;
                }

                var bytes = FileService?.ReadAllBytes(CoverPageTemplateFilePath);
                // Bytes and file name are set before ReloadEntities so the designer loads the new
                // drawing; leaving selection mode also re-enables saving.
                JobCoverPageProfile.CoverPageTemplateBytes = bytes;
                JobCoverPageProfile.FileName = Path.GetFileName(CoverPageTemplateFilePath);
                IsTemplateSelectionMode = false;
                CoverPageDesignerProxy?.ReloadEntities();
                // Job title block images are offered after the reload, so the new image mappings
                // receive them.
                AddJobTitleBlockImagesToCoverPageOptions();
                IsIntilizing = false;
            }
            catch (Exception ex)
            {
                // Failures here are only logged, with no toast.
                ErrorLogger.LogSync(ex);
            }
        }

        /// <summary>
        /// Rebuilds all three profile menus from CoverPageProfiles together, skipping profiles
        /// without a name so every entry has a command parameter. Assigning new list instances
        /// makes SetProperty raise change notifications.
        /// </summary>
        internal void LoadProfilesContextMenu()
        {
            var changeItems = new List<MenuItemViewModel>();
            var defaultItems = new List<MenuItemViewModel>();
            var deleteItems = new List<MenuItemViewModel>();

            foreach (var p in CoverPageProfiles)
            {
                if (p.Name is not null)
                {
                    changeItems.Add(new MenuItemViewModel(p.Name, ChangeProfileCommand));
                    defaultItems.Add(new MenuItemViewModel(p.Name, SetNewJobDefaultProfileCommand));
                    deleteItems.Add(new MenuItemViewModel(p.Name, DeleteProfileCommand));
                }
            }

            CPPContextMenuItems = changeItems;
            DefaultCCPContextMenuItems = defaultItems;
            DeleteCPContextMenuItems = deleteItems;
        }

        public DelegateCommand<string>? _deleteProfileCommand;
        public DelegateCommand<string> DeleteProfileCommand =>
            _deleteProfileCommand ??= new DelegateCommand<string>(DeleteProfile, _ => CanManageTeamSettings);
        /// <summary>
        /// Removes a profile from the shared team settings, so it disappears for every team member
        /// once written back.
        /// </summary>
        private async void DeleteProfile(string? name)
        {
            if (!CanManageTeamSettings) return;

            try
            {
                if (name is null) return;
                if (!_messageDialog.Prompt("Deleting a profile cannot be undone. This will remove it for all team members.", "Confirm Delete")) return;

                if (_cachedTeamWbpSettings?.CoverPageProfiles == null) return;

                // Exact name match here, unlike the trimmed, case-insensitive lookup used when
                // saving.
                var profileToDelete = _cachedTeamWbpSettings.CoverPageProfiles.FirstOrDefault(p => p.Name == name);
                if (profileToDelete is null) return;

                _cachedTeamWbpSettings.CoverPageProfiles.Remove(profileToDelete);

                // Also remove from local user settings if it's the local default
                var roamingSettings = UserSettingsService.RoamingUserSettings;
                // If the deleted profile was this user's default for new jobs, the default is
                // cleared so it doesn't point at a removed profile.
                if (roamingSettings?.CoverPageSettings?.DefaultCoverPage?.Name == name)
                {
                    roamingSettings.CoverPageSettings.DefaultCoverPage = null;
                    UserSettingsService.UpdateRoamingUserSettings(roamingSettings);
                }

                await UserSettingsService.UpdateTeamWbpSettingsAsync(_cachedTeamWbpSettings);
                await LoadCoverPageProfilesAsync();
            }
            catch (Exception ex)
            {
                QuickToaster!.ShowError("Error deleting profile\r\n" + ex.Message);
            }
        }
        DelegateCommand<string>? _changeProfileCommand;
        public DelegateCommand<string> ChangeProfileCommand =>
            _changeProfileCommand ??= new DelegateCommand<string>(ChangeProfile);
        /// <summary>
        /// Set around applying a template or profile; it raises no change notification.
        /// </summary>
        public bool IsIntilizing { get; internal set; } = false;
        /// <summary>
        /// Replaces the job's working profile with one built from the chosen shared profile.
        /// </summary>
        private void ChangeProfile(string? name)
        {
            try
            {
                if (name is null) return;
                if (_appService.Job is null) return;
                // The prompt appears only when the job already has a saved cover page; otherwise
                // the switch happens without asking.
                if (_appService.Job?.CoverPageProfile is not null && !_messageDialog.Prompt("Changing the cover page profile will replace the existing note values.", "Confirm Change")) return;
                // First throws if the name is no longer in the list; the catch reports it.
                var profile = CoverPageProfiles.First(p => p.Name == name);
                IsIntilizing = true;
                // The new view model is built from the chosen profile, the current profile's model
                // and the job.
                JobCoverPageProfile = new CoverPageProfileViewModel(profile, JobCoverPageProfile!.ToModel(), CoverPageDesignerProxy, _appService.Job);
                IsIntilizing = false;
                // The guard avoids a redundant property change when not in selection mode.
                if (IsTemplateSelectionMode) IsTemplateSelectionMode = false;
                CoverPageDesignerProxy?.ReloadEntities();
                AddJobTitleBlockImagesToCoverPageOptions();
            }
            catch (Exception ex)
            {
                QuickToaster!.ShowError("Error changing profile\r\n" + ex.Message);
                ErrorLogger.Catch2(ex);
            }
        }
        /// <summary>
        /// Picks the working profile in order: the job's saved profile, then the user's default
        /// template, then a blank profile with no job. Template selection mode is on whenever the
        /// result has no template bytes.
        /// </summary>
        private void LoadJobCoverPage()
        {
            var job = _appService.Job;
            // Called from OnNavigatedTo, whose catch reports this exception.
            if (job is null) throw new NullReferenceException("Job cannot be null at LoadJobCoverPage");
            var coverPageFromSettings = UserSettingsService.GetDefaultCoverPageTemplate();

            //Has a cover page already been saved with the Job
            if (job.CoverPageProfile is not null)
            {
                JobCoverPageProfile = new(job.CoverPageProfile!, CoverPageDesignerProxy, job);
                IsTemplateSelectionMode = JobCoverPageProfile.CoverPageTemplateBytes == null;
            }
            //Or get the a local default template
            else if (coverPageFromSettings is not null)
            {
                JobCoverPageProfile = new(coverPageFromSettings, CoverPageDesignerProxy, job);
                IsTemplateSelectionMode = JobCoverPageProfile.CoverPageTemplateBytes == null;
            }
            //Or get the blank template
            else
            {
                JobCoverPageProfile = new(new(), CoverPageDesignerProxy, null);
                IsTemplateSelectionMode = true;
            }

            // The snapshot is taken right after loading, so a freshly opened page counts as
            // unchanged.
            ResetStateJobCoverPageProfile = JobCoverPageProfile!.DeepCopy();
            AddJobTitleBlockImagesToCoverPageOptions();
        }

        /// <summary>
        /// Reloads team settings into the cache, migrates any personal profiles, then publishes the
        /// list and menus. On failure the list and menus are emptied, and the cache keeps whatever
        /// was last assigned.
        /// </summary>
        private async Task LoadCoverPageProfilesAsync()
        {
            try
            {
                _cachedTeamWbpSettings = await UserSettingsService.GetTeamWbpSettingsAsync();
                if (_cachedTeamWbpSettings.CoverPageProfiles == null)
                    _cachedTeamWbpSettings.CoverPageProfiles = [];

                await MigrateUserProfilesToTeamSettingsAsync();

                // The collection copies the cached list, so later edits to the cache show only
                // after the next reload.
                CoverPageProfiles = new ObservableCollection<CoverPageProfile>(_cachedTeamWbpSettings.CoverPageProfiles);
                LoadProfilesContextMenu();
            }
            catch (Exception ex)
            {
                ErrorLogger?.Catch2(ex);
                QuickToaster?.ShowError("Error loading cover page profiles\r\n" + ex.Message);
                CoverPageProfiles = [];
                LoadProfilesContextMenu();
            }
        }

        /// <summary>
        /// Moves profiles stored in the user's roaming settings into the shared team settings. Only
        /// users who can manage team settings migrate, and names already present (trimmed,
        /// case-insensitive) are skipped. Example: personal "A" and "B" with team "a" adds only
        /// "B"; because one profile moved, the whole personal list, including "A", is then cleared.
        /// </summary>
        private async Task MigrateUserProfilesToTeamSettingsAsync()
        {
            var userSettings = UserSettingsService.RoamingUserSettings;
            var userProfiles = userSettings?.CoverPageSettings?.CoverPageProfiles;

            if (userProfiles == null || userProfiles.Count == 0)
                return;

            if (!CanManageTeamSettings)
                return;

            var migratedProfiles = new List<string>();

            foreach (var userProfile in userProfiles)
            {
                if (userProfile.Name == null) continue;
                var exists = _cachedTeamWbpSettings!.CoverPageProfiles!.Any(tp =>
                    tp.Name?.Trim().ToLower() == userProfile.Name.Trim().ToLower());

                if (!exists)
                {
                    _cachedTeamWbpSettings.CoverPageProfiles!.Add(userProfile);
                    migratedProfiles.Add(userProfile.Name);
                }
            }

            if (migratedProfiles.Count > 0 && _cachedTeamWbpSettings != null)
            {
                await UserSettingsService.UpdateTeamWbpSettingsAsync(_cachedTeamWbpSettings);
                // The personal list is cleared only after the team write completes, so a failed
                // write leaves the personal profiles in place.
                userSettings!.CoverPageSettings!.CoverPageProfiles.Clear();
                UserSettingsService.UpdateRoamingUserSettings(userSettings);
                QuickToaster?.ShowSuccess("A bug was resolved where Cover Page Templates were not being shared between team members.");
            }
        }

        /// <summary>
        /// Both the save state and its tooltip depend on the job permission, so both are
        /// re-announced and the save command is re-queried.
        /// </summary>
        private void OnActiveJobPermissionChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanSaveJobCoverPage));
            RaisePropertyChanged(nameof(SaveJobToolTip));
            _saveCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// On startup the download is skipped entirely when the cover page folder already exists; a
        /// manual run always fetches. Files are written only when missing, so existing drawings are
        /// never overwritten.
        /// </summary>
        private async void DownloadCoverPages(bool isStartup = false)
        {
            try
            {
            var Docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var dir = Path.Combine(Docs, @"FendeVio\16\Cover Pages");
            // The non-short-circuit & evaluates both sides but gives the same result as &&.
            if (Directory.Exists(dir) & isStartup)
                return;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var templates = await _apiClient.TitleBlocks.GetAllCoverPagesAsync();
            foreach (var temp in templates)
            {
                var path = Path.Combine(dir, temp.FileName);
                // Skips server file names that resolve outside the target folder, such as ones
                // containing "..".
                if (!IsPathInsideFolder(dir, path))
                    continue;
                if(!File.Exists(path))
                    File.WriteAllBytes(path, temp.Bytes);
            }
            // This toast appears whenever the cover page loop finishes, even if no new file was
            // written.
            QuickToaster?.ShowSuccess("Cover Pages have been downloaded. Click Browse... to select one.");
            var dirTb = Path.Combine(Docs, @"FendeVio\16\Title Blocks");
            if (!Directory.Exists(dirTb))
                Directory.CreateDirectory(dirTb);
            var titleBlocks = await _apiClient.TitleBlocks.GetAllTitleBlocksAsync();
            // The title block toast is shown only when at least one new file was written.
            bool downloaded = false;
            foreach (var tb in titleBlocks)
            {
                var path = Path.Combine(dirTb, tb.FileName);
                if (!IsPathInsideFolder(dirTb, path))
                    continue;
                if (!File.Exists(path))
                {
                    File.WriteAllBytes(path, tb.Bytes);
                    if (!downloaded)
                        downloaded = true;
                }
            }
            if (downloaded)
                QuickToaster?.ShowSuccess("New v16 Title Blocks downloaded and added to the " + @"FendeVio\16\Title Blocks" + " folder.");
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error downloading cover pages" +
                        "\r\n" + ex.Message);
                ErrorLogger.Catch2(ex);
            }
        }

        /// <summary>
        /// Appends exactly one separator to the normalized folder, so "C:\Docs\Cover Pages2\a.dwg"
        /// is not treated as inside "C:\Docs\Cover Pages"; the comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            var folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// As an async void navigation callback, it reports its own failures; a missing job stops
        /// the load before anything is assigned.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                if (_appService.Job is null)
                    throw new NullReferenceException("Job is null");

                Job = _appService.Job;

                // This call is not awaited, so downloading runs alongside the cover page load
                // below; it catches and reports its own failures.
                DownloadCoverPages(true);

                LoadJobCoverPage();
                // Profiles load after the job cover page, so the menus reflect team settings while
                // the page already shows the job's profile.
                await LoadCoverPageProfilesAsync();

                ExpandPageSetup = true;
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError("Error loading cover page\r\n" + ex.Message);
                ErrorLogger.Catch2(ex);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance for every navigation to the view.
            return true;
        }

        /// <summary>
        /// Compares the serialized working profile with the snapshot; if they differ and the user
        /// confirms, SaveJob runs, and declining discards the changes. Any exception is swallowed
        /// so leaving the page is never blocked.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            try
            {
                var currentSerializedData = JobCoverPageProfile!.SearializedCopy();
                var previouslySaved = ResetStateJobCoverPageProfile!.SearializedCopy();

                var current = FormatJson(currentSerializedData);
                var previous = FormatJson(previouslySaved);

                if (currentSerializedData != previouslySaved)
                {
                    if (_messageDialog.Prompt("Save Changes Before Exiting?", "Confirm Action"))
                    {
                        SaveJob();
                        return;
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Overwrites the two JSON files on the desktop and prepares a ProcessStartInfo for the
        /// "code" command with --diff, previous file first.
        /// </summary>
        public void SaveSerializedProfilesToDesktopAndDiff(string current, string previous)
        {
            // Define the output directory, which defaults to the Desktop
            string outputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            // Define unique file names for the current and previous serialized data
            string currentFilePath = Path.Combine(outputDirectory, "coverpage_current.json");
            string previousFilePath = Path.Combine(outputDirectory, "coverpage_previous.json");

            // Write both serialized strings to their respective files, overwriting any existing files
            File.WriteAllText(currentFilePath, current);
            File.WriteAllText(previousFilePath, previous);

            // Prepare the start info for VS Code's diff view on the new files
            System.Diagnostics.ProcessStartInfo psi = new();
            psi.FileName = "code";
            psi.Arguments = $"--diff \"{previousFilePath}\" \"{currentFilePath}\"";
            psi.UseShellExecute = true;
        }
        /// <summary>
        /// Indents valid JSON, and returns the input unchanged if it doesn't parse.
        /// </summary>
        private string FormatJson(string json)
        {
            try
            {
                return JToken.Parse(json).ToString(Newtonsoft.Json.Formatting.Indented);
            }
            catch
            {
                return json; // Fallback: return original string if parse fails
            }
        }
        /// <summary>
        /// Delegates to FileNameParsingUtils.ExtractDimensions and returns its tuple unchanged.
        /// </summary>
        public static (double? Width, double? Height, bool? IsPortrait) ExtractDimensions(string path)
        {
            return FileNameParsingUtils.ExtractDimensions(path);
        }
        /// <summary>
        /// Drops null entries from the job's title block image mappings, replacing the list only
        /// when some were null. Each remaining image with bytes is then offered to every image
        /// mapping of the profile, which skips duplicates, so repeated calls don't add the same
        /// image twice.
        /// </summary>
        private void AddJobTitleBlockImagesToCoverPageOptions()
        {
            if (Job?.TitleBlockImageMappings != null)
            {
                if (JobCoverPageProfile?.ImageMapping != null)
                {
                    var nullsFixedTBImages = Job!.TitleBlockImageMappings.Where(i => i != null).ToList();
                    if (Job!.TitleBlockImageMappings.Count != nullsFixedTBImages.Count)
                        Job!.TitleBlockImageMappings = nullsFixedTBImages;

                    foreach (var img in nullsFixedTBImages)
                        if (img.Bytes != null)
                            foreach (var mapping in JobCoverPageProfile.ImageMapping)
                                mapping.AddImageOptionIfNotDuplicate(img.Bytes);
                }
            }
        }
        private DelegateCommand? _downloadCoverPagesCommand;
        public DelegateCommand DownloadCoverPagesCommand => _downloadCoverPagesCommand ??= new DelegateCommand(DownloadCoverPagesExecute);
        /// <summary>
        /// DownloadCoverPages catches and reports its own errors, and as an async void method it
        /// does not pass exceptions back to this caller.
        /// </summary>
        private void DownloadCoverPagesExecute()
        {
            try
            {
                DownloadCoverPages();
            }
            catch (Exception ex)
            {
                QuickToaster!.ShowError("Error downloading cover pages" +
                        "\r\n" + ex.Message);
                ErrorLogger.Catch2(ex);
            }
        }
    }
}
