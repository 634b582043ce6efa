/*
 * Backs the dialog that creates, edits or copies an elevation in the current job. OnDialogOpening
 * reads the mode and elevationId parameters and takes the job from the app service. It then fills
 * the framing-system drop-down from the frames of the job's elevations followed by the catalog
 * master frames the job references, and prefills fields according to the mode. CreateCommand
 * validates the input and reports the first failure through ErrorMessage. It then inserts, updates
 * or copies through the injected services, reloads new or copied elevations into the in-memory
 * job, and raises RequestClose with the elevation id, while CancelCommand raises it with null.
 * OnDialogOpening must run before any command, because Job and Elevation are only set there.
 */
using System; // Action
using System.Linq; // Linq

using System.Collections.Generic; // List<T>
using System.Collections.ObjectModel; // ObservableCollection<T>

using FendeVio.UIFramework.Mvvm; // ViewModelBase
using FendeVio.UIFramework.Dialogs; // IDialogAware, IMessageDialog, IFormNavigationService

using FendeVio.Services;
using FendeVio.Entities;
using FendeVio.Data.Services.MSAccess;

using GalaSoft.MvvmLight.CommandWpf; // RelayCommand

namespace FendeVio.Controls.Elevations
{
    public class NewElevationViewModel : ViewModelBase, IDialogAware
    {

        private const int MAX_LENGTH_OF_CODE_FIELD = 5;

        //
        // INJECTED
        //

        private readonly IFramingSystemService framingSystemService;
        private readonly IAppService appService;
        private readonly IMessageDialog messageDialog;
        private readonly IFormNavigationService formNavigationService;
        private readonly IElevationFramingSystemService elevationFramingSystemService;
        private readonly IElevationService elevationService;
        private readonly IElevationCopyService elevationCopyService;
        private readonly IElevationLoader elevationLoader;
        private readonly IUserDefaultsService userDefaultsService;
        private readonly IJobService jobService;

        //
        // Properties
        //

        private Elevation Elevation { get; set; } // stashed from OnDialogOpening for later use
        
        /// <summary>
        /// Rows from job elevations come first in sort order, followed by catalog masters, and ids
        /// are not deduplicated. Lookups by Id therefore take the first match, or the last match
        /// when new mode defaults the frame.
        /// </summary>
        public ObservableCollection<FramingSystemSelection> PreviouslySelectedFramingSystems { get; set; } = new ObservableCollection<FramingSystemSelection>();

        // Determine whether a new, edited, or copied elevation
        private string _Mode;
        /// <summary>
        /// Holds "new", "edit" or "copy"; anything else is handled as new when opening. The setter
        /// also raises NeedsAFramingSystemSelection, because that value is derived from Mode.
        /// </summary>
        public string Mode
        {
            get { return _Mode; }
            set
            {
                Set(ref _Mode, value, nameof(Mode));
                RaisePropertyChanged(nameof(NeedsAFramingSystemSelection));
            }
        }
        /// <summary>
        /// True only in edit or new mode with the "Elevation" option, whose type is Unknown. For
        /// example, copy mode gives false, and new mode with "Cut List" gives false.
        /// </summary>
        public bool NeedsAFramingSystemSelection
        {
            get
            {
                if(Mode == "edit" || Mode == "new")
                {
                    return SelectedElevationTypeOption?.Type == ElevationType.Unknown;
                }
                return false;
            }
        }

        private string _Title = "New Elevation";
        public string Title
        {
            get { return _Title; }
            set { Set(ref _Title, value, nameof(Title)); }
        }

        // Description
        private string _ElevationDescription;
        public string ElevationDescription
        {
            get { return _ElevationDescription; }
            set { Set(ref _ElevationDescription, value, nameof(ElevationDescription)); }
        }

        // Code
        private string _ElevationCode;
        public string ElevationCode
        {
            get { return _ElevationCode; }
            set { Set(ref _ElevationCode, value, nameof(ElevationCode)); }
        }

        // ElevationTypeOptions
        private List<ElevationTypeOption> _ElevationTypeOptions = new List<ElevationTypeOption>
        {
             new ElevationTypeOption { Caption = "Elevation", Type = ElevationType.Unknown },
             new ElevationTypeOption { Caption = "Cut List", Type = ElevationType.CutList }
        };
        public List<ElevationTypeOption> ElevationTypeOptions
        {
            get { return _ElevationTypeOptions; }
            set { Set(ref _ElevationTypeOptions, value, nameof(ElevationTypeOptions)); }
        }

        // SelectedElevationTypeOption
        private ElevationTypeOption _SelectedElevationTypeOption;
        /// <summary>
        /// Raises NeedsAFramingSystemSelection too, since it depends on the selected type.
        /// </summary>
        public ElevationTypeOption SelectedElevationTypeOption
        {
            get { return _SelectedElevationTypeOption; }
            set
            {
                Set(ref _SelectedElevationTypeOption, value, nameof(SelectedElevationTypeOption));
                RaisePropertyChanged(nameof(NeedsAFramingSystemSelection));
            }
        }

        /// <summary>
        /// One drop-down row. Id is the framing system id, IsMaster is set only for catalog rows,
        /// and OriginalFrameId is filled only for rows built from job elevations.
        /// </summary>
        public class FramingSystemSelection
        {
            public int Id { get; set; }
            public string Description { get; set; }
            public bool IsMaster { get; set; }
            public int OriginalFrameId { get; set; }
        }

        private FramingSystemSelection _SelectedFramingSystem;
        public FramingSystemSelection SelectedFramingSystem
        {
            get { return _SelectedFramingSystem; }
            set { Set(ref _SelectedFramingSystem, value, nameof(SelectedFramingSystem)); }
        }

        private string _ErrorMessage;
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { Set(ref _ErrorMessage, value, nameof(ErrorMessage)); }
        }

        /// <summary>
        /// Null until OnDialogOpening sets it. GetNextCode and ExecuteCreateCommand both
        /// dereference it.
        /// </summary>
        public Job Job { get; private set; }

        //
        // Constructor
        //
        public NewElevationViewModel()
        {
            // This constructor sets no services, so only the property defaults are usable. Opening
            // the dialog or running a command needs the injecting constructor.
            SelectedElevationTypeOption = ElevationTypeOptions[0];
            Mode = "new";
        }

        public NewElevationViewModel(IFramingSystemService framingSystemService, IAppService appService, IMessageDialog messageDialog, IFormNavigationService formNavigationService, IElevationFramingSystemService elevationFramingSystemService, IElevationService elevationService, IElevationCopyService elevationCopyService, IElevationLoader elevationLoader, IUserDefaultsService userDefaultsService, IJobService jobService)
        {
            this.framingSystemService = framingSystemService;
            this.appService = appService;
            this.messageDialog = messageDialog;
            this.formNavigationService = formNavigationService;
            this.elevationFramingSystemService = elevationFramingSystemService;
            this.elevationService = elevationService;
            this.elevationCopyService = elevationCopyService;
            this.elevationLoader = elevationLoader;
            this.userDefaultsService = userDefaultsService;
            this.jobService = jobService;

            // Starts on the "Elevation" option, whose type is Unknown. Mode stays null until
            // OnDialogOpening sets it.
            SelectedElevationTypeOption = ElevationTypeOptions[0];
        }

        public event Action<object> RequestClose;

        //
        // Methods
        //

        // Get next elevation code.
        public string GetNextCode()
        {
            // Starts at count + 1 and counts upward until no elevation's code equals the number as
            // text. For example, 3 elevations coded "1", "2" and "4" give a start of 4, which is
            // taken, so the result is "5". Comparison is exact text, so a code of "04" does not
            // block 4.
            int currentIndex = Job.Elevations.Count + 1;
            while (Job.Elevations.Any(e => e.Code == currentIndex.ToString()))
            {
                currentIndex++;
            }
            return currentIndex.ToString();
        }

        public void OnDialogOpening(DialogParameters parameters)
        {
            // Parameters
            Mode = parameters.GetValue<string>("mode");
            var elevationId = parameters.GetValue<int>("elevationId");

            // The job's elevation collection is sorted in place next, so the drop-down lists
            // elevation frames in sort order and the shared job sees the new order too.
            Job = appService.CurrentJob;

            // Populate the previously selected drop down list
            // Sort by SortIndex
            Job.Elevations.SortBySortIndex();
            foreach (Elevation e in Job.Elevations)
            {
                AddElevationToSelectionList(e);
            }

            // Catalog master frames are appended after all elevation rows.
            foreach (FramingSystem masterSystem in this.framingSystemService.FindMasterFramesReferencedByJob(Job.Id))
            {
                AddSystemToSelectionList(masterSystem);
            }

            // Edit and copy return early and skip the fallback at the end. In copy mode
            // SelectedFramingSystem stays unset, and in edit mode it stays null if the elevation's
            // frame has no row.
            switch (Mode)
            {
                case "edit":
                    Title = "Edit Elevation";
                    // elevationId is expected to match an elevation of the job, because Elevation
                    // is dereferenced immediately afterwards. First throws if the elevation's type
                    // matches neither option.
                    Elevation = Job.Elevations.FirstOrDefault(e => e.Id == elevationId);
                    SelectedElevationTypeOption = ElevationTypeOptions.First(o => o.Type == Elevation.Type);
                    ElevationDescription = Elevation.Name;
                    ElevationCode = Elevation.Code;
                    SelectedFramingSystem = PreviouslySelectedFramingSystems.FirstOrDefault(x => x.Id == Elevation.FrameId);
                    return;
                case "copy":
                    Elevation = Job.Elevations.FirstOrDefault(e => e.Id == elevationId);
                    Title = "Copy Elevation - " + Elevation.Name + " (" + Elevation.Code + ")";
                    SelectedElevationTypeOption = ElevationTypeOptions.First(o => o.Type == Elevation.Type);
                    ElevationDescription = "Copy of " + Elevation.Name;
                    // A copy gets a fresh code from GetNextCode rather than the source's code.
                    ElevationCode = GetNextCode();
                    return;
                default:
                    Title = "New Elevation";
                    ElevationCode = GetNextCode();

                    // Default copy frame to last elevation's value
                    int lastElevationIndex = Job.Elevations.Count;
                    // The last elevation is taken to have SortIndex equal to the count; for
                    // example, 3 elevations look for SortIndex 3. If none matches or it has no
                    // frame, the id is 0, no row usually matches, and the fallback below applies.
                    Elevation lastElevation = Job.Elevations.FirstOrDefault(e => e.SortIndex == lastElevationIndex);
                    int lastElevationFrameId = lastElevation?.Frame?.Id ?? 0;
                    SelectedFramingSystem = PreviouslySelectedFramingSystems.LastOrDefault(x => x.Id == lastElevationFrameId);
                    break;
            }

            // Falls back to the first row, or to null when the list is empty.
            if (SelectedFramingSystem == null)
            {
                // Default no Selected System to first in list
                SelectedFramingSystem = PreviouslySelectedFramingSystems.FirstOrDefault();
            }
        }

        // Add an elevation to combobox list
        private void AddElevationToSelectionList(Elevation elevation)
        {
            // Elevations without a frame add no row. The code is right-aligned in a width of 5, so
            // code "SF1" yields "Elev   SF1 - " followed by the trimmed frame description.
            var fs = new FramingSystemSelection();
            if (elevation.Frame == null)
                return;
            fs.Description = string.Format("Elev {0,5} - {1}", elevation.Code, elevation.Frame.Description.Trim());
            fs.OriginalFrameId = elevation.Frame.OriginalFrameId;
            fs.Id = elevation.Frame.Id;
            PreviouslySelectedFramingSystems.Add(fs);
        }
        
        // Add a master system to combobox list
        private void AddSystemToSelectionList(FramingSystem masterSystem)
        {
            // Catalog rows get IsMaster and the master's id but no OriginalFrameId.
            var fs = new FramingSystemSelection();
            fs.Description = String.Format("{0} (from catalog)", masterSystem.Description.Trim());
            fs.IsMaster = true;
            fs.Id = masterSystem.Id;
            PreviouslySelectedFramingSystems.Add(fs);
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        // Commands
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get
            {
                // Created lazily once. CanExecute is always true, so all validation happens inside
                // Execute.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(
                    () => ExecuteCancelCommand(),
                    () => true
                ));
            }
        }

        private void ExecuteCancelCommand()
        {
            RequestClose?.Invoke(null);
        }

        private RelayCommand _findFramingSystemCommand;
        public RelayCommand FindFramingSystemCommand
        {
            get
            {
                return _findFramingSystemCommand ?? (_findFramingSystemCommand = new RelayCommand(
                    () => ExecuteFindFramingSystemCommand(),
                    () => true
                ));
            }
        }

        private void ExecuteFindFramingSystemCommand()
        {
            // Show the Framing Systems view (in select mode)
            var parameters = new DialogParameters();
            // "select" mode asks the framing systems dialog to return a chosen id.
            parameters.Add("mode", "select");

            int? selectedId = null;
            // selectedId is checked right after ShowDialog, so it only sees a result if the
            // callback has run by the time ShowDialog returns.
            formNavigationService.ShowDialog("FramingSystemsView", parameters, result =>
            {
                // A cancelled dialog or a non-int result leaves selectedId null, and nothing
                // changes.
                selectedId = result as int?;
            });
            if (selectedId.HasValue)
            {
                FramingSystem fs = this.framingSystemService.FindOne(selectedId.Value, false);
                // The row is appended even if that id is already listed. First then selects the
                // earliest row with that id, which may be an existing one.
                AddSystemToSelectionList(fs);
                SelectedFramingSystem = PreviouslySelectedFramingSystems.First(x => x.Id == fs.Id);

                // Clears any earlier message, such as the missing framing system error.
                ErrorMessage = null;
            }
        }

        private RelayCommand _createCommand;
        public RelayCommand CreateCommand
        {
            get
            {
                return _createCommand ?? (_createCommand = new RelayCommand(
                    () => ExecuteCreateCommand(),
                    () => true
                ));
            }
        }

        /// <summary>
        /// Checks run in order: description, code presence, code length, unique code, framing
        /// system. The first failure sets ErrorMessage and stops without saving anything.
        /// </summary>
        private void ExecuteCreateCommand()
        {
            // Validate and Normalize
            var elevationType = this.SelectedElevationTypeOption?.Type ?? ElevationType.Unknown;

            // Null or whitespace-only text counts as empty after trimming.
            var description = ElevationDescription?.Trim();
            if (string.IsNullOrEmpty(description))
            {
                ErrorMessage = "Description is required.";
                return;
            }

            var elevationCode = ElevationCode?.Trim();
            if (string.IsNullOrEmpty(elevationCode))
            {
                ErrorMessage = "Code is required.";
                return;
            }
            // The limit applies after trimming, so "SF01  " becomes "SF01" and passes.
            if (elevationCode.Length > 6)
            {
                ErrorMessage = "Code must be 6 characters or less.";
                return;
            }

            // check for duplicate elevation codes
            foreach (Elevation elevation in Job.Elevations)
            {
                // Any other elevation with the same exact, case-sensitive code blocks the save.
                // Only in edit mode is the elevation being edited excluded, matched by Id.
                if (elevation.Code == elevationCode && (Mode != "edit" || elevation.Id != this.Elevation?.Id))
                {
                    ErrorMessage = "An Elevation with the Code '" + elevationCode + "' already exists.";
                    return;
                }
            }

            // Validate framing system selection
            if ((Mode == "edit" || Mode == "new") &&
                SelectedElevationTypeOption.Type == ElevationType.Unknown &&
                SelectedFramingSystem == null)
            {
                // This mirrors NeedsAFramingSystemSelection, so copy mode and cut lists never
                // require a selection.
                ErrorMessage = "A framing system must be selected.";
                return;
            }

            // Determine action based on Mode
            switch (Mode)
            {
                case "new":
                    var newElevation = new Elevation();
                    newElevation.Type = elevationType;
                    newElevation.Name = description;
                    newElevation.Code = elevationCode;
                    newElevation.Quantity = 1;
                    // Appending at Count + 1 keeps SortIndex matching the count, which the
                    // default-frame lookup in OnDialogOpening relies on.
                    newElevation.SortIndex = Job.Elevations.Count + 1;
                    newElevation.FinishColumn = Job.DefaultFinishIndex;
                    newElevation.FinishColor = Job.DefaultFinish;
                    newElevation.JobId = Job.Id;
                    newElevation.Job = Job;

                    // Insert to database

                    if (elevationType == ElevationType.CutList)
                    {
                        // Cut list: simple
                        elevationService.Insert(newElevation);
                    }
                    else
                    {
                        // Regular elevation: with master system
                        var master = framingSystemService.FindOne(this.SelectedFramingSystem.Id, true);
                        // The selected row's Id is looked up as a framing system whether the row
                        // came from an elevation or from the catalog. A null result means it no
                        // longer exists, and the dialog stays open after the message.
                        if (master == null)
                        {
                            messageDialog.ShowMessage("Framing System Not Found", "The selected framing system was not found. It may have been removed moments ago. If the issue persists, please contact technical support.");
                            return;
                        }
                        // Insert or InsertElevationWithMasterFrame must leave newElevation.Id set.
                        // That id is then reloaded into the job and returned to the caller.
                        elevationFramingSystemService.InsertElevationWithMasterFrame(newElevation, master, Job.Parts);
                    }
                    // Load elevation into app state
                    LoadElevationIntoCurrentJob(newElevation.Id);

                    // Adjust parent job's elevation count
                    jobService.UpdateElevationCount(Job.Id);

                    // Return new id to caller
                    RequestClose(newElevation.Id);
                    break;
                
                case "edit":
                    // Cut lists and unchanged frames only save the name and code. Short-circuiting
                    // means a null SelectedFramingSystem is never read for a cut list. A
                    // non-cut-list elevation with no frame has a null Frame?.Id, so it takes the
                    // master-frame path.
                    if (Elevation.Type == ElevationType.CutList || Elevation.Frame?.Id == SelectedFramingSystem.Id)
                    {
                        Elevation.Name = description;
                        Elevation.Code = elevationCode;
                        elevationService.Update(Elevation);
                    }
                    else
                    {
                        // Update with (potentially) new framing system
                        var master = framingSystemService.FindOne(this.SelectedFramingSystem.Id, true);
                        if (master == null)
                        {
                            messageDialog.Show("The selected frame no longer exists.", "Framing System Not Found");
                            return;
                        }
                        // The job back-reference is set on the elevation before it goes to the
                        // framing-system service.
                        Elevation.Job = Job;
                        elevationFramingSystemService.UpdateElevationWithMasterFrame(Elevation, master, Job.Parts);
                        Elevation.IsDirty = true; // Force refresh of computed fields displayed on elevation list.
                    }
                    // Return updated id to caller
                    RequestClose?.Invoke(Elevation.Id);
                    break;

                case "copy":
                    // The copy is placed at the end of the sort order with the validated code and
                    // description, and the service returns the new elevation's id.
                    var newElevationId = this.elevationCopyService.CopyElevation(Elevation, elevationCode, description, Job.Elevations.Count + 1);
                    // Load elevation into app state
                    LoadElevationIntoCurrentJob(newElevationId);
                    // Return new id to caller
                    RequestClose?.Invoke(newElevationId);
                    // Adjust parent job's elevation count
                    this.jobService.UpdateElevationCount(Job.Id);
                    break;
            }
        }

        /// <summary>
        /// Loads the elevation from the database and adds it to the current job.
        /// </summary>
        /// <param name="elevationId"></param>
        private void LoadElevationIntoCurrentJob(int elevationId)
        {
            // Load the elevation (using the Elevation Loader)

            var userDefaults = this.userDefaultsService.FindOne(appService.User.Id);

            // The elevation is reloaded from storage with the current user's defaults.
            // AddOrReplaceElevation then puts it into the in-memory job, replacing any entry it
            // matches.
            Elevation newElevation = this.elevationLoader.Load(elevationId, userDefaults, false);

            JobManagerService jobManagerService = new JobManagerService(null, null);
            jobManagerService.AddOrReplaceElevation(Job, newElevation);
        }

    }
}
