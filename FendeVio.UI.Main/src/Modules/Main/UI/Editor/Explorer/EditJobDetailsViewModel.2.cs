/*
 * Backs an edit form for the app's current job. OnNavigatedTo copies the job's fields into
 * bindable properties, builds the finish list and then loads the contact list asynchronously. Save
 * writes the edited values back onto the same Job object and sends it to the API. Whether Save is
 * enabled comes from one chain of checks, SaveDisabledReason, which CanSave and
 * HasSaveDisabledReason both read. The read-only state captured at navigation, together with the
 * permission context, decides whether a read-only job may be unlocked and saved. After a save the
 * job's elevations are marked dirty and reprocessed, and the window navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.Themes;
using FendeVio.UI.Common.UI.Bootstrap;
using FendeVio.UI.Main.UI.Contacts;
using FendeVio.Modules.Main.Services;
using Newtonsoft.Json.Linq;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class EditJobDetailsViewModel : BindableBase, IWindowManagerAware, INavigationAware, FendeVio.UI.Common.UI.IToasterAware
    {
        readonly IAppService _appService;
        readonly IApiClient _apiClient;
        public readonly IEventAggregator _eventAggregator;
        readonly IErrorLogger _errorLogger;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// Holds the job's read-only state as loaded in OnNavigatedTo, and unlike IsReadOnly it
        /// does not follow the checkbox. This lets SaveDisabledReason tell unlocking a locked job
        /// apart from leaving it locked. Save clears it once the unlock call has been sent.
        /// </summary>
        private bool _jobWasReadOnly;

        /// <summary>
        /// Rebuilt from job.Finishes on every navigation, and JobSelectedFinish is picked from it
        /// by name.
        /// </summary>
        private List<Finish> _jobVendorFinishesList = new List<Finish>();
        public List<Finish> JobVendorFinishesList
        {
            get { return _jobVendorFinishesList; }
            set { SetProperty(ref _jobVendorFinishesList, value); }
        }

        private Finish _jobSelectedFinish;
        public Finish JobSelectedFinish
        {
            get { return _jobSelectedFinish; }
            set { SetProperty(ref _jobSelectedFinish, value); }
        }

        private string _title = "Edit Job Details";

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public EditJobDetailsViewModel(
            IAppService appService,
            IApiClient apiClient,
            IEventAggregator eventAggregator,
            IErrorLogger errorLogger,
            IEditorPermissionContext editorPermissionContext)
        {
            _appService = appService;
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
            _editorPermissionContext = editorPermissionContext;

            // Permission changes for the active job arrive here, so the read-only toggle, the
            // disabled reason and the Save button refresh even though no property of this view
            // model changed.
            _editorPermissionContext.ActiveJobChanged += OnEditorPermissionsChanged;
            WindowManager = null;
        }

        private void OnEditorPermissionsChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanToggleReadOnly));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Cancel, Save and AddDeveloper call through WindowManager without a null check, so it has
        /// to be assigned before any of those commands runs.
        /// </summary>
        public IWindowManager WindowManager { get; set; }
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _estimator;

        public string Estimator
        {
            get { return _estimator; }
            set { SetProperty(ref _estimator, value); }
        }

        private string _status;

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        private DateTime? _bidDate;

        public DateTime? BidDate
        {
            get { return _bidDate; }
            set { SetProperty(ref _bidDate, value); }
        }

        private string _notes;

        public string Notes
        {
            get { return _notes; }
            set { SetProperty(ref _notes, value); }
        }

        private string _glassPONumber;

        public string GlassPONumber
        {
            get { return _glassPONumber; }
            set { SetProperty(ref _glassPONumber, value); }
        }

        private string _finalPartsPONumber;

        public string FinalPartsPONumber
        {
            get { return _finalPartsPONumber; }
            set { SetProperty(ref _finalPartsPONumber, value); }
        }

        private double _sawBladeThickness;

        public double SawBladeThickness
        {
            get { return _sawBladeThickness; }
            set { SetProperty(ref _sawBladeThickness, value); }
        }

        private double _lengthAddForRakedCuts;

        public double LengthAddForRakedCuts
        {
            get { return _lengthAddForRakedCuts; }
            set { SetProperty(ref _lengthAddForRakedCuts, value); }
        }

        private double _lengthAddForArchedCuts;

        public double LengthAddForArchedCuts
        {
            get { return _lengthAddForArchedCuts; }
            set { SetProperty(ref _lengthAddForArchedCuts, value); }
        }

        private bool _autoSpliceAtLength;

        public bool AutoSpliceAtLength
        {
            get { return _autoSpliceAtLength; }
            set { SetProperty(ref _autoSpliceAtLength, value); }
        }

        private bool _doNotAskAgainAutoSplice;

        public bool DoNotAskAgainAutoSplice
        {
            get { return _doNotAskAgainAutoSplice; }
            set { SetProperty(ref _doNotAskAgainAutoSplice, value); }
        }

        private bool _isReadOnly;

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                // The save state is re-raised only on an actual change, because SaveDisabledReason
                // depends on IsReadOnly together with _jobWasReadOnly.
                if (SetProperty(ref _isReadOnly, value))
                {
                    RaisePropertyChanged(nameof(SaveDisabledReason));
                    RaisePropertyChanged(nameof(HasSaveDisabledReason));
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool CanToggleReadOnly => _editorPermissionContext.CanToggleActiveJobReadOnly;

        /// <summary>
        /// Checks run in a fixed order, the first failing one wins, and null means Save is allowed.
        /// Example: a thickness of 5 with no finish reports only the thickness message. Thickness
        /// must lie in (0, 4], so 4 passes while 0 and 4.01 fail.
        /// </summary>
        public string SaveDisabledReason
        {
            get
            {
                if (SawBladeThickness > 4 || SawBladeThickness <= 0)
                {
                    return "Saw blade thickness must be between 0 and 4.";
                }

                if (JobSelectedFinish == null)
                {
                    return "Please select a finish.";
                }

                if (string.IsNullOrEmpty(Name))
                {
                    return "Please enter a job name.";
                }

                // The job was loaded read-only and the box is now unchecked. Unlocking needs
                // toggle permission, and when it is granted this returns null without also
                // checking CanEditActiveJob.
                if (_jobWasReadOnly && !IsReadOnly)
                {
                    return _editorPermissionContext.CanToggleActiveJobReadOnly
                        ? null
                        : "You don't have permission to change the Read Only state of this job.";
                }

                // The job is still read-only as loaded, so nothing may be saved until the box is
                // cleared. A job that was editable and is now checked falls through to the
                // edit-permission check.
                if (_jobWasReadOnly && IsReadOnly)
                {
                    return "This job is marked Read Only. Uncheck Read Only to save changes.";
                }

                return _editorPermissionContext.CanEditActiveJob
                    ? null
                    : "You don't have permission to edit this job.";
            }
        }

        public bool HasSaveDisabledReason => SaveDisabledReason != null;

        private Contact _developer;

        public Contact Developer
        {
            get { return _developer; }
            set { SetProperty(ref _developer, value); }
        }

        private Contact _contractor;
        public Contact Contractor
        {
            get { return _contractor; }
            set { SetProperty(ref _contractor, value); }
        }

        private Contact _architect;
        public Contact Architect
        {
            get { return _architect; }
            set { SetProperty(ref _architect, value); }
        }

        List<Contact> contacts;
        public List<Contact> Contacts
        {
            get { return contacts; }
            set { SetProperty(ref contacts, value); }
        }

        DelegateCommand _cancelCommand;

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        void Cancel()
        {
            this.WindowManager.GoBack();
        }

        DelegateCommand _saveCommand;

        /// <summary>
        /// Created on first access. The four observed properties re-evaluate CanSave when they
        /// change, and permission changes and the IsReadOnly setter also raise it explicitly.
        /// Status, Notes and the remaining fields never affect it.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ??
            (_saveCommand = new DelegateCommand(Save, CanSave)
                .ObservesProperty(() => JobSelectedFinish)
                .ObservesProperty(() => Name)
                .ObservesProperty(() => SawBladeThickness)
                .ObservesProperty(() => IsReadOnly));

        private bool CanSave()
        {
            return SaveDisabledReason == null;
        }

        /// <summary>
        /// Because this is async void, failures cannot reach the caller. Any exception from the API
        /// calls or from processing goes to the error logger, GoBack is skipped and the form stays
        /// open.
        /// </summary>
        private async void Save()
        {
            var job = _appService.Job;
            if(job == null) return;
            try
            {


                // region Job Settings
                if (JobSelectedFinish == null)
                {
                    // Repeats two of the CanSave checks, so returning here leaves the job
                    // unchanged and the form open.
                    return;
                }

                if (string.IsNullOrEmpty(Name))
                {
                    return;
                }
                // The unlock is sent as its own call before the full update. Clearing
                // _jobWasReadOnly stops SaveDisabledReason from treating the job as still locked.
                // If a later step throws, both the unlock already sent and the cleared flag remain
                // in effect.
                if (_jobWasReadOnly && !IsReadOnly)
                {
                    await _apiClient.Jobs.UpdateIsReadOnlyAsync(job.Id, false);
                    job.IsReadOnly = false;
                    _jobWasReadOnly = false;
                }
                // These assignments change the Job object that _appService.Job returned, and they
                // happen before the API call, so an exception in the update below does not undo
                // them.
                job.Finish = JobSelectedFinish;
                job.FinishName = JobSelectedFinish.Name;
                job.FinishId = JobSelectedFinish.Id;
                job.Status = Status;
                job.BidDate = BidDate;
                job.Notes = Notes;
                job.Name = Name;
                job.Estimator = Estimator;
                job.GlassPONumber = GlassPONumber;
                job.FinalPartsPONumber = FinalPartsPONumber;
                job.SawBladeThickness = SawBladeThickness;
                job.LengthAddForArchedCuts = LengthAddForArchedCuts;
                job.LengthAddForRakedCuts = LengthAddForRakedCuts;
                job.Settings.AutoSpliceAtLength = AutoSpliceAtLength;
                job.Settings.DoNotAskAgainAutoSplice = DoNotAskAgainAutoSplice;
                job.Contractor = Contractor;
                job.Developer = Developer;
                job.Architect = Architect;
                // IsReadOnly is written last, so checking Read Only on an editable job saves these
                // edits and locks the job in the same update.
                job.IsReadOnly = IsReadOnly;
                // endregion

                // This overwrites the entire job document.
                await _apiClient.JobPatchClient.UpdateJob(job);

                // Subscribers to JobUpdatedEvent are notified first. Then every elevation is
                // flagged dirty, and only after that is ProcessElevations awaited.
                _eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);
                job.Elevations.ForEach(e => e.IsDirty = true);

                // process all elevations for this job
                await _appService.ProcessElevations(0, false);

                this.WindowManager.GoBack(Name);

            }
            catch (Exception exception)
            {
                _errorLogger.Catch2(exception);
            }
        }

        /// <summary>
        /// Reloads every field from the current job each time the view is navigated to, so edits
        /// abandoned through Cancel are gone on the next visit. Throws if no job is loaded.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var job = _appService.Job;
            if (job == null) throw new InvalidOperationException("Cannot navigate to EditJobDetailsViewModel while the AppService.Job is null.");
            
            Title = "Edit Job Details";

            Name = job.Name;
            Status = job.Status;
            BidDate = job.BidDate;
            Notes = job.Notes;

            // General
            SawBladeThickness = job.SawBladeThickness;
            LengthAddForArchedCuts = job.LengthAddForArchedCuts;
            LengthAddForRakedCuts = job.LengthAddForRakedCuts;
            Estimator = job.Estimator;
            GlassPONumber = job.GlassPONumber;
            FinalPartsPONumber = job.FinalPartsPONumber;
            AutoSpliceAtLength = job.Settings.AutoSpliceAtLength;
            DoNotAskAgainAutoSplice = job.Settings.DoNotAskAgainAutoSplice;
            // LoadContacts replaces these with the matching list entries once contacts arrive.
            Developer = job.Developer;
            Contractor = job.Contractor;
            Architect = job.Architect;

            // _jobWasReadOnly is set before IsReadOnly because the IsReadOnly setter raises
            // SaveDisabledReason, which reads it. The explicit raises that follow cover a reload
            // where IsReadOnly keeps its old value and its setter raises nothing.
            _jobWasReadOnly = job.IsReadOnly;
            IsReadOnly = job.IsReadOnly;
            RaisePropertyChanged(nameof(CanToggleReadOnly));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));

            //setup the Job vendor finish list
            this.BuildJobVendorFinishesList(job);

            //setup the currently selected job vendor finish
            SetCurrentlySelectedFinish(job);

            // The finishes are built before the selection because the selection searches that
            // list. LoadContacts is async void and is not awaited, so navigation completes with
            // the job's own contact objects selected and the contact list arrives later.
            LoadContacts(job);
        }

        /// <summary>
        /// For each of Developer, Contractor and Architect, looks the job's contact up by Id in the
        /// fetched list. An entry that matches in every serialized field is selected, so the
        /// selection is an object the list holds. If the entry differs or is missing, the job's own
        /// copy is appended to Contacts and selected instead. Example: a job Contractor with Id 12
        /// whose name differs from list entry 12 leaves both in the list and selects the job's
        /// version. A null fetch result leaves Contacts and the selections as they were.
        /// </summary>
        private async void LoadContacts(Job job)
        {
            try
            {
                var contacts = await _apiClient.Contacts.GetAllContactsAsync();
                if (contacts != null)
                {
                    // Contacts is replaced with a new list, which raises its change notification.
                    // The Add calls below extend that list without raising another.
                    Contacts = contacts.ToList();
                    if (job.Developer != null)
                    {
                        var d = Contacts.FirstOrDefault(c => c.Id == job.Developer.Id);
                        if (d != null)
                        {
                            if (CompareObjects(job.Developer, d))
                            {
                                this.Developer = d;

                            }
                            else
                            {
                                Contacts.Add(job.Developer);
                                this.Developer = job.Developer;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Developer);
                            this.Developer = job.Developer;
                        }

                    }

                    if (job.Contractor != null)
                    {
                        var c = Contacts.FirstOrDefault(c => c.Id == job.Contractor.Id);
                        if (c != null)
                        {
                            if (CompareObjects(job.Contractor, c))
                            {
                                this.Contractor = c;

                            }
                            else
                            {
                                Contacts.Add(job.Contractor);
                                this.Contractor = job.Contractor;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Contractor);
                            this.Contractor = job.Contractor;
                        }
                    }

                    if (job.Architect != null)
                    {
                        var a = Contacts.FirstOrDefault(c => c.Id == job.Architect.Id);
                        if (a != null)
                        {
                            if (CompareObjects(job.Architect, a))
                            {
                                this.Architect = a;

                            }
                            else
                            {
                                Contacts.Add(job.Architect);
                                this.Architect = job.Architect;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Architect);
                            this.Architect = job.Architect;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the fetch or the comparison are logged, and the selections set in
                // OnNavigatedTo remain.
                _errorLogger.Catch2(e);
            }

            
        }

        /// <summary>
        /// Serializes both objects with Json.NET and compares the resulting token trees. Two
        /// different instances therefore count as equal when every serialized property has the same
        /// value.
        /// </summary>
        public static bool CompareObjects(object obj1, object obj2)
        {
            JToken t1 = JToken.FromObject(obj1);
            JToken t2 = JToken.FromObject(obj2);

            return JToken.DeepEquals(t1, t2);
        }

        //this method will be used to filter the job vendor finish list to the currently selected option based on the finish name of the current job
        private void SetCurrentlySelectedFinish(Job job)
        {
            var selectedFinish = job.Finish;
            // Matching is by Name, not Id. When no entry has the job's finish name, the selection
            // is null and Save stays disabled with the finish message. A job without a finish
            // compares against a null name.
            JobSelectedFinish = JobVendorFinishesList.FirstOrDefault(x => x.Name == selectedFinish?.Name);
        }

        //this method is to setup the job vendor finish list with the full queried list
        private void BuildJobVendorFinishesList(Job job)
        {
            // If job.Finishes is null, the List copy constructor below throws
            // ArgumentNullException and OnNavigatedTo fails.
            List<Finish> tempList = job.Finishes;
            // A new list replaces the previous one, so navigating here again does not duplicate
            // entries and the binding is notified.
            JobVendorFinishesList = new List<Finish>(tempList);
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view, which is
        /// why OnNavigatedTo resets all of its state.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        DelegateCommand<string> _addDeveloperCommand;

        public DelegateCommand<string> AddDeveloperCommand => _addDeveloperCommand ?? (_addDeveloperCommand = new DelegateCommand<string>(AddDeveloper));

        /// <summary>
        /// obj names the role to fill: "Contractor" or "Developer", while any other value,
        /// including null, fills Architect. A null dialog result changes nothing, and a new contact
        /// is selected but not added to Contacts. A result that is not a ContactViewModel throws
        /// InvalidCastException, which is shown through QuickToaster, or dropped when QuickToaster
        /// is null.
        /// </summary>
        void AddDeveloper(string obj)
        {
            try
            {
                var parameters = new NavigationParameters
                {
                    { "request", new ContactItemViewNavigationRequest(FendeVio.UI.Common.UI.ModificationMode.Create, null)}
                };
                var newContactItem = (ContactViewModel)this.WindowManager.ShowDialog("ContactItemView", parameters);
                if (newContactItem != null)
                {
                    if (obj == "Contractor")
                    {
                        this.Contractor = newContactItem.ToModel();

                    }
                    else if (obj == "Developer")
                    {
                        this.Developer = newContactItem.ToModel();

                    }
                    else
                    {
                        this.Architect = newContactItem.ToModel();

                    }
                }
            }
            catch (Exception e)
            {
                QuickToaster?.ShowError(e.Message);
            }
        }
    }
}
