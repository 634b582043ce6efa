/*
 * Backs the edit-job-details dialog. On navigation it copies the app service's current job into
 * bindable fields. Save writes those fields back onto the same job object, sends it through the
 * patch client, publishes JobUpdatedEvent, reprocesses every elevation and goes back.
 * SaveDisabledReason holds all the validation rules, and CanSave, HasSaveDisabledReason and the
 * read-only setter derive from it. _jobWasReadOnly keeps the job's state at load, so clearing Read
 * Only can be told apart from an ordinary edit. Contacts load asynchronously after navigation, and
 * the job's stored contacts are matched against the server list.
 */
using CalvaVex.MVVM;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using ToastNotifications.Messages;
using FendeVio.Data.Services;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Modules.Main.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.UI.Contacts;
using FendeVio.Modules.Main.UI.Jobs;

namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    public class EditJobDetailsViewModel : BindableBase, IWindowManagerAware, INavigationAware, IToasterAware
    {
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        public readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;
        private readonly IEditorPermissionContext _editorPermissionContext;
        /// <summary>
        /// IsReadOnly as loaded in OnNavigatedTo; it stays fixed while the user toggles the
        /// checkbox and is cleared only after Save has unlocked the job on the server.
        /// </summary>
        private bool _jobWasReadOnly;

        public EditJobDetailsViewModel(IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IErrorLogger errorLogger, IEditorPermissionContext editorPermissionContext)
        {
            this._appService = appService;
            this._apiClient = apiClient;
            this._eventAggregator = eventAggregator;
            this._errorLogger = errorLogger;
            this._editorPermissionContext = editorPermissionContext;
            _editorPermissionContext.ActiveJobChanged += OnEditorPermissionsChanged;
        }

        /// <summary>
        /// Permission values are read live from the context, not cached, so raising change
        /// notifications is enough for bindings and SaveCommand to pick up the new active job's
        /// rights.
        /// </summary>
        private void OnEditorPermissionsChanged(object? sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(CanToggleReadOnly));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));
            SaveCommand.RaiseCanExecuteChanged();
        }

        #region Properties
        private List<Finish> _jobVendorFinishesList = new List<Finish>();
        public List<Finish> JobVendorFinishesList
        {
           get => _jobVendorFinishesList;
           set => SetProperty(ref _jobVendorFinishesList, value);
        }
        
        /// <summary>
        /// A selector only shows this as chosen if it is one of the instances in
        /// JobVendorFinishesList; SetCurrentlySelectedFinish picks it by name, and null blocks
        /// saving.
        /// </summary>
        private Finish _jobSelectedFinish;
        public Finish JobSelectedFinish
        {
            get => _jobSelectedFinish;
            set => SetProperty(ref _jobSelectedFinish, value);
        }

        private string _title = "Edit Job Details";
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public IWindowManager? WindowManager { get; set; }

        public ToastNotifications.Notifier? Toaster { get; set; }

        public ToastNotifications.Notifier? QuickToaster { get; set; }

        public ToastNotifications.Notifier? ToasterQuickTip { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _estimator;
        public string Estimator
        {
            get => _estimator;
            set => SetProperty(ref _estimator, value);
        }

        private string _status;
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        private DateTime? _bidDate;
        public DateTime? BidDate
        {
            get => _bidDate;
            set => SetProperty(ref _bidDate, value);
        }

        private string _notes;
        public string Notes
        {
            get => _notes;
            set => SetProperty(ref _notes, value);
        }

        private string _glassPONumber;
        public string GlassPONumber
        {
            get => _glassPONumber;
            set => SetProperty(ref _glassPONumber, value);
        }

        private string _finalPartsPONumber;
        public string FinalPartsPONumber
        {
            get => _finalPartsPONumber;
            set => SetProperty(ref _finalPartsPONumber, value);
        }

        private double _sawBladeThickness;
        public double SawBladeThickness
        {
            get => _sawBladeThickness;
            set => SetProperty(ref _sawBladeThickness, value);
        }

        private double _lengthAddForRakedCuts;
        public double LengthAddForRakedCuts 
        {
            get => _lengthAddForRakedCuts;
            set => SetProperty(ref _lengthAddForRakedCuts, value);
        }

        private double _lengthAddForArchedCuts;
        public double LengthAddForArchedCuts
        {
            get => _lengthAddForArchedCuts;
            set => SetProperty(ref _lengthAddForArchedCuts, value);
        }

        private BulkheadFillerRuleSource _bulkheadFillerRuleSource;
        public BulkheadFillerRuleSource BulkheadFillerRuleSource
        {
            get => _bulkheadFillerRuleSource;
            set => SetProperty(ref _bulkheadFillerRuleSource, value);
        }

        private bool _autoSpliceAtLength;
        public bool AutoSpliceAtLength
        {
            get => _autoSpliceAtLength;
            set => SetProperty(ref _autoSpliceAtLength, value);
        }

        private bool _doNotAskAgainAutoSplice;
        public bool DoNotAskAgainAutoSplice
        {
            get => _doNotAskAgainAutoSplice;
            set => SetProperty(ref _doNotAskAgainAutoSplice, value);
        }

        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                // Notifies only on a real change, because SaveDisabledReason depends on IsReadOnly
                // compared with _jobWasReadOnly and the save button must follow it.
                if (SetProperty(ref _isReadOnly, value))
                {
                    RaisePropertyChanged(nameof(SaveDisabledReason));
                    RaisePropertyChanged(nameof(HasSaveDisabledReason));
                    SaveCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Has no setter to raise its own notification; OnNavigatedTo and
        /// OnEditorPermissionsChanged raise it.
        /// </summary>
        public bool CanToggleReadOnly => _editorPermissionContext.CanToggleActiveJobReadOnly;

        /// <summary>
        /// Checks run in a fixed order and the first failure wins, so one message shows at a time.
        /// An unlock (loaded read-only, now unchecked) needs only the toggle permission and skips
        /// the edit-permission check; a job still marked read-only is refused. Example: thickness
        /// 2, a finish, a name, loaded read-only, now unchecked, with toggle allowed, returns null
        /// even without edit permission.
        /// </summary>
        public string? SaveDisabledReason
        {
            get
            {
                // Boundaries: 0 is rejected and 4 is accepted, so the valid range is above 0 up to
                // and including 4.
                if (SawBladeThickness > 4 || SawBladeThickness <= 0)
                    return "Saw blade thickness must be between 0 and 4.";
                if (JobSelectedFinish == null)
                    return "Please select a finish.";
                if (string.IsNullOrEmpty(Name))
                    return "Please enter a job name.";
                if (_jobWasReadOnly && !IsReadOnly)
                {
                    if (!_editorPermissionContext.CanToggleActiveJobReadOnly)
                        return "You don't have permission to change the Read Only state of this job.";
                    return null;
                }
                if (_jobWasReadOnly && IsReadOnly)
                    return "This job is marked Read Only. Uncheck Read Only to save changes.";
                if (!_editorPermissionContext.CanEditActiveJob)
                    return "You don't have permission to edit this job.";
                return null;
            }
        }

        /// <summary>
        /// Runs the whole rule chain again on each read.
        /// </summary>
        public bool HasSaveDisabledReason => SaveDisabledReason != null;

        public Contact Developer
        {
            get => _developer;
            set => SetProperty(ref _developer, value);
        }

        public Contact Contractor
        {
            get => _contractor;
            set => SetProperty(ref _contractor, value);
        }

        public Contact Architect
        {
            get => _architect;
            set => SetProperty(ref _architect, value);
        }

        private Contact _developer;
        private Contact _contractor;
        private Contact _architect;
        private List<Contact> contacts;

        public List<Contact> Contacts
        {
            get => contacts;
            set => SetProperty(ref contacts, value);
        }
        #endregion

        #region Commands

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel));

        void Cancel()
        {
            // Leaves without writing anything back; edits exist only in this view model's fields
            // until Save.
            WindowManager.GoBack();
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// ObservesProperty re-queries CanSave when any of these four properties raises
        /// PropertyChanged; permission changes reach the command through explicit
        /// RaiseCanExecuteChanged calls instead.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave)
                .ObservesProperty(() => JobSelectedFinish)
                .ObservesProperty(() => Name)
                .ObservesProperty(() => SawBladeThickness)
                .ObservesProperty(() => IsReadOnly));

        /// <summary>
        /// Uses the same rules shown to the user, so the button is disabled exactly when a reason
        /// is displayed.
        /// </summary>
        private bool CanSave() => SaveDisabledReason == null;

        /// <summary>
        /// The job from the app service is changed in place, so the rest of the app sees the new
        /// values before the server update returns. Exceptions inside the try go to the error
        /// logger and do not escape this async void handler.
        /// </summary>
        private async void Save()
        {
            var job_ = _appService.Job;
            if (job_ is null) return;

            try
            {
                // These guards repeat two SaveDisabledReason checks; returning here leaves the
                // dialog open and the job unchanged.
                if (JobSelectedFinish is null) return;
                if (string.IsNullOrEmpty(Name)) return;

                // The unlock is sent as its own call before the full update, and _jobWasReadOnly
                // is cleared so later checks treat the job as editable. If this call throws, no
                // field has been written to the job yet.
                if (_jobWasReadOnly && !IsReadOnly)
                {
                    await _apiClient.Jobs.UpdateIsReadOnlyAsync(job_.Id, false);
                    job_.IsReadOnly = false;
                    _jobWasReadOnly = false;
                }

                // The finish is stored as the object plus its name and id, taken from the same
                // selection so the three agree.
                job_.Finish = JobSelectedFinish;

                job_.FinishName = JobSelectedFinish.Name;
                job_.FinishId = JobSelectedFinish.Id;
                job_.Status = Status;
                job_.BidDate = BidDate;
                job_.Notes = Notes;
                job_.Name = Name;

                job_.Estimator = Estimator;
                job_.GlassPONumber = GlassPONumber;
                job_.FinalPartsPONumber = FinalPartsPONumber;
                job_.SawBladeThickness = SawBladeThickness;
                job_.LengthAddForArchedCuts = LengthAddForArchedCuts;
                job_.LengthAddForRakedCuts = LengthAddForRakedCuts;
                job_.BulkheadFillerRuleSource = BulkheadFillerRuleSource;
                job_.Settings.AutoSpliceAtLength = AutoSpliceAtLength;
                job_.Settings.DoNotAskAgainAutoSplice = DoNotAskAgainAutoSplice;
                job_.Contractor = Contractor;
                job_.Developer = Developer;   
                job_.Architect = Architect;
                // Uses the current checkbox value, so a job that was editable can be locked in the
                // same save that edits it.
                job_.IsReadOnly = IsReadOnly;

                // If this throws, the in-memory job keeps the edited values and the dialog stays
                // open.
                await this._apiClient.JobPatchClient.UpdateJob(job_);

                // job updated have to upload price list, alt ids, contacts etc.
                _eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job_);

                
                // Marks every elevation dirty and awaits ProcessElevations, so the dialog closes
                // only after processing returns.
                job_.Elevations.ForEach(e => e.IsDirty = true);
                await _appService.ProcessElevations(0, false);

                // Hands the saved name back to the previous view.
                WindowManager.GoBack(Name);
            }
            catch (Exception ex)
            {
                // Failures from the server calls or from processing are logged, and the dialog is
                // not closed.
                _errorLogger.Catch2(ex, true, null);
            }
        }
  
        #endregion

        /// <summary>
        /// Throws if there is no current job. Every field is reloaded from the job each time the
        /// view is shown, so unsaved edits from an earlier visit are discarded. _jobWasReadOnly is
        /// set before IsReadOnly so the setter's notifications already see the loaded state.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var job_ = _appService.Job;
            if (job_ is null) throw new InvalidOperationException("Cannot navigate to EditJobDetailsViewModel while the AppService.Job is null.");

            Title = "Edit Job Details";
            Name = job_.Name;
            Status = job_.Status;
            BidDate = job_.BidDate;
            Notes = job_.Notes;
            SawBladeThickness = job_.SawBladeThickness;
            LengthAddForArchedCuts = job_.LengthAddForArchedCuts;
            LengthAddForRakedCuts = job_.LengthAddForRakedCuts;
            BulkheadFillerRuleSource = job_.BulkheadFillerRuleSource;
            Estimator = job_.Estimator;
            GlassPONumber = job_.GlassPONumber;
            FinalPartsPONumber = job_.FinalPartsPONumber;
            AutoSpliceAtLength = job_.Settings.AutoSpliceAtLength;
            DoNotAskAgainAutoSplice = job_.Settings.DoNotAskAgainAutoSplice;
            Architect = job_.Architect;
            Developer = job_.Developer;
            Contractor = job_.Contractor;
            _jobWasReadOnly = job_.IsReadOnly;
            IsReadOnly = job_.IsReadOnly;

            // Needed because IsReadOnly's setter stays silent when the value equals the previous
            // visit's value.
            RaisePropertyChanged(nameof(CanToggleReadOnly));
            RaisePropertyChanged(nameof(SaveDisabledReason));
            RaisePropertyChanged(nameof(HasSaveDisabledReason));

            // The list must be built before the selection is set, because the selection is looked
            // up in it.
            BuildJobVendorFinishesList(job_);
            SetCurrentlySelectedFinish(job_);

            // Runs without being awaited; contacts arrive after navigation finishes and set the
            // contact properties then.
            LoadContacts(job_);
        }


        /// <summary>
        /// Replaces Contacts with the server list, then handles developer, contractor and architect
        /// the same way. A server entry with the same Id is selected only if it serializes
        /// identically to the job's copy. Otherwise, or if no entry has that Id, the job's own copy
        /// is appended and selected. The picker can then hold two entries with one Id. A null
        /// result leaves Contacts unchanged and the selections as OnNavigatedTo set them.
        /// </summary>
        private async void LoadContacts(Job job)
        {
            try
            {
                var contacts_ = await _apiClient.Contacts.GetAllContactsAsync();
                if (contacts_ != null)
                {
                    this.Contacts = contacts_.ToList();

                    // Developer.
                    if (job.Developer != null)
                    {
                        // Matching is by Id only; CompareObjects then decides which instance to
                        // select.
                        var developerContact = Contacts.FirstOrDefault(c => c.Id == job.Developer.Id);
                        if (developerContact != null)
                        {
                            bool areEqual = CompareObjects(job.Developer, developerContact);
                            if (areEqual)
                            {
                                Developer = developerContact;
                            }
                            else
                            {
                                Contacts.Add(job.Developer);
                                Developer = job.Developer;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Developer);
                            Developer = job.Developer;
                        }
                    }

                    // Contractor.
                    if (job.Contractor != null)
                    {
                        var contractorContact = Contacts.FirstOrDefault(c => c.Id == job.Contractor.Id);
                        if (contractorContact != null)
                        {
                            bool areEqual = CompareObjects(job.Contractor, contractorContact);
                            if (areEqual)
                            {
                                Contractor = contractorContact;
                            }
                            else
                            {
                                Contacts.Add(job.Contractor);
                                Contractor = job.Contractor;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Contractor);
                            Contractor = job.Contractor;
                        }
                    }
                    
                    // Architect.
                    if (job.Architect != null)
                    {
                        var architectContact = Contacts.FirstOrDefault(c => c.Id == job.Architect.Id);
                        if (architectContact != null)
                        {
                            bool areEqual = CompareObjects(job.Architect, architectContact);
                            if (areEqual)
                            {
                                Architect = architectContact;
                            }
                            else
                            {
                                Contacts.Add(job.Architect);
                                Architect = job.Architect;
                            }
                        }
                        else
                        {
                            Contacts.Add(job.Architect);
                            Architect = job.Architect;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this._errorLogger.Catch2(exception, true, null);
            }

        }

        /// <summary>
        /// Serializes both objects with Json.NET and compares the token trees. Equality therefore
        /// means every serialized value matches, whatever the references or any Equals override.
        /// </summary>
        public static bool CompareObjects(object obj1, object obj2)
        {
            // Convert the objects to JToken
            var json1 = JToken.FromObject(obj1);
            var json2 = JToken.FromObject(obj2);

            // Compare the two JSON objects
            return JToken.DeepEquals(json1, json2);
        }

        void SetCurrentlySelectedFinish(Job job)
        {
            var jobFinish_ = job.Finish;
            // Matches by Name, not by Id or reference, so the selection is the list's own
            // instance. If the job has no finish, only a list entry whose Name is null can match,
            // and no match leaves the selection null, which blocks saving.
            this.JobSelectedFinish = JobVendorFinishesList.FirstOrDefault(x => x.Name == jobFinish_?.Name);
        }

        void BuildJobVendorFinishesList(Job job)
        {
            var jobVendorsFinishes_ = job.Finishes;
            // Replaces the existing list, so each navigation to this view shows only this job's
            // finishes.
            this.JobVendorFinishesList = new List<Finish>(jobVendorsFinishes_);
        }

        /// <summary>
        /// Returning true lets the region reuse this instance on later navigations, which is why
        /// OnNavigatedTo reloads every field.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #region AddDeveloper Command
        private DelegateCommand<string>? _addDeveloperCommand;
        public DelegateCommand<string> AddDeveloperCommand =>
            _addDeveloperCommand ?? (_addDeveloperCommand = new DelegateCommand<string>(AddDeveloper));


        /// <summary>
        /// obj chooses the role: "Contractor" or "Developer" sets that property, and any other
        /// value, including null, sets Architect. A null dialog result changes nothing; any
        /// exception, including a failed cast, is shown as an error toast.
        /// </summary>
        private void AddDeveloper(string obj)
        {
            try
            {
                // Create navigation parameters
                var new_contact_parameters = new NavigationParameters
                {
                    {"request", new ContactItemViewNavigationRequest(ModificationMode.Create, null) }
                };

                // Navigate to the ContactItemView
                var model = (ContactViewModel)WindowManager.ShowDialog("ContactItemView", new_contact_parameters);

                if (model != null)
                {
                    // The pickers list Contacts, so the new contact joins them to show as chosen.
                    var contact = model.ToModel();
                    // A new list is built rather than added to in place, so the setter sees a new
                    // reference and raises PropertyChanged.
                    Contacts = (Contacts ?? new List<Contact>()).Append(contact).ToList();

                    if(obj == "Contractor")
                        this.Contractor = contact;

                    else if(obj == "Developer")
                        this.Developer = contact;

                    else
                        this.Architect = contact;
                }
            }
            catch (Exception ex)
            {
                QuickToaster?.ShowError(ex.Message);
            }
        }
        #endregion
    }

  




}
