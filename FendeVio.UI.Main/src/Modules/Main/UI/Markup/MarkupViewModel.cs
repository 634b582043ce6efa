/*
 * Backs the markup editor for the current job. It keeps a working MarkupSummary copied from the
 * job and mirrors its fields into bindable properties. Most setters write their value into that
 * summary and call CalculateAndUpdateMarkupSummary, which passes the summary and the material
 * bases to IMarkupCalculator, copies the results back and reloads every property through
 * UpdateViewModelFromSummary, with CalculatingIsSuspended blocking re-entry. OnNavigatedTo loads
 * the summary synchronously, then starts loading contacts and the team's markup configurations
 * without awaiting them. The estimator and contractor blocks can be linked to the company contact
 * or to a job contact slot, and Save copies the summary back onto the job and patches it through
 * the API.
 */
using CalvaVex.MVVM.Dialogs;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.CommonModels;
using FendeVio.Core;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Markup;
using FendeVio.Reports.Data.Markup;
using FendeVio.UI.Common;
using FendeVio.UI.Common.Prism;
using FendeVio.UI.Common.UI;
using FendeVio.UI.Main.Reports;
using FendeVio.UI.Main.Services;
using FendeVio.UI.Main.UI.Contacts;

namespace FendeVio.Modules.Main.UI.Markup
{
    public class MarkupViewModel : BindableBase, INavigationAware, IWindowManagerAware, IToasterAware
    {
        // ------------------------------------------------------------------
        // Job Contact Fields
        // Two source-tracked editor sections: Estimator info and Contractor
        // info. Each editor's combobox enumerates the same MarkupContactSource
        // list; the selected source drives whether the fields auto-populate
        // from a contact or stay editable for custom entry.
        // ------------------------------------------------------------------

        private MarkupContactSource _estimatorSource;
        /// <summary>
        /// The two source fields are normally written only through their setters.
        /// RebuildContactOptions restores them directly, so that restoring a selection does not
        /// repopulate or blank the contact fields.
        /// </summary>
        private MarkupContactSource _contractorSource;
        private DelegateCommand _copyEstimatorToManualCommand;
        private DelegateCommand _copyContractorToManualCommand;
        private DelegateCommand<MarkupContactSource?> _addContactCommand;

        private readonly IMessageDialog _messageDialog;
        private readonly IAppService _appService;
        /// <summary>
        /// Supplies the My Company contact used by the option lists, and the team settings that
        /// hold the shared markup configurations.
        /// </summary>
        private readonly IUserSettingsService _userSettingsService;
        /// <summary>
        /// Used for the job patch, the full contact list and the dataset settings that mirror the
        /// team's default configuration.
        /// </summary>
        private readonly IApiClient _apiClient;
        private readonly IReportService _reportService;
        private readonly IErrorLogger _errorLogger;
        private readonly IErrorListService _errorListService;
        private readonly IReportReadinessService _reportReadinessService;
        /// <summary>
        /// Does all the markup arithmetic. This class only feeds it _summary plus the bases from
        /// BuildMarkupInputs, then copies the totals and the per-line amounts back.
        /// </summary>
        private readonly IMarkupCalculator _markupCalculator;
        /// <summary>
        /// Used once per load, in CalculateAndApplyBaseMaterialCostsFromJob, to seed base costs and
        /// measurements into the summary from the job and its data cache.
        /// </summary>
        private readonly IMarkupInputBuilder _markupInputBuilder;
        /// <summary>
        /// Decides CanManageTeamSettings. The flag is read through this context on every access
        /// rather than cached, so the command predicates see its current answer.
        /// </summary>
        private readonly IEditorPermissionContext _editorPermissionContext;
        private readonly IExportService _exportService;
        private readonly ILocalUserSettingsService _localUserSettingsService;

        /// <summary>
        /// Picking a source drives the five estimator fields. A source whose option carries a
        /// contact copies that contact in. A job slot with no contact blanks the fields. None, or a
        /// My Company option with no contact, leaves whatever text is already there. Setting the
        /// current value again returns at once, so neither the fields nor the totals are touched.
        /// </summary>
        public MarkupContactSource EstimatorSource
        {
            get => _estimatorSource;
            set
            {
                if (_estimatorSource == value) return;
                _estimatorSource = value;
                // The summary stores Custom Entry as null rather than None. Example: choosing
                // Architect stores Architect, and choosing Custom Entry stores null.
                _summary.EstimatorSource = value == MarkupContactSource.None ? null : value;

                // The contact comes from the option list, so it is the one captured at the last
                // RebuildContactOptions, not a fresh read of the job slot.
                Contact contact = FindContact(EstimatorContactOptions, value);
                if (contact != null)
                {
                    PopulateEstimatorFromContact(contact);
                }
                else if (IsJobSlot(value))
                {
                    // picker slots (Architect / Developer / Contractor) can exist with no
                    // contact yet -- stay editable and blank so the user starts from scratch.
                    ClearEstimatorFields();
                }

                // The dependent flags and the picker value are raised after the fields have
                // changed, so bindings read the new source and the new text together.
                RaisePropertyChanged(nameof(EstimatorSource));
                RaisePropertyChanged(nameof(IsEstimatorEditable));
                RaisePropertyChanged(nameof(IsEstimatorContactLinked));
                RaisePropertyChanged(nameof(IsEstimatorJobSlot));
                RaisePropertyChanged(nameof(SelectedEstimatorJobContact));

                // Populating or clearing already recalculates once per field. This final call
                // covers the sources that change no field, such as switching to None.
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Mirrors EstimatorSource for the contractor block, using ContractorContactOptions and the
        /// contractor fields. The two editors are independent, so both may point at the same source
        /// at once.
        /// </summary>
        public MarkupContactSource ContractorSource
        {
            get => _contractorSource;
            set
            {
                if (_contractorSource == value) return;
                _contractorSource = value;
                _summary.ContractorSource = value == MarkupContactSource.None ? null : value;

                Contact contact = FindContact(ContractorContactOptions, value);
                if (contact != null)
                {
                    PopulateContractorFromContact(contact);
                }
                else if (IsJobSlot(value))
                {
                    // picker slots (Architect / Developer / Contractor) can exist with no
                    // contact yet -- stay editable and blank so the user starts from scratch.
                    ClearContractorFields();
                }

                RaisePropertyChanged(nameof(ContractorSource));
                RaisePropertyChanged(nameof(IsContractorEditable));
                RaisePropertyChanged(nameof(IsContractorContactLinked));
                RaisePropertyChanged(nameof(IsContractorJobSlot));
                RaisePropertyChanged(nameof(SelectedContractorJobContact));

                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// The editable flag is true only for None, and the linked flag is its exact negation, so
        /// any other source, even an empty job slot, reports itself as linked.
        /// </summary>
        public bool IsEstimatorEditable => EstimatorSource == MarkupContactSource.None;
        public bool IsEstimatorContactLinked => EstimatorSource != MarkupContactSource.None;
        public bool IsContractorEditable => ContractorSource == MarkupContactSource.None;
        public bool IsContractorContactLinked => ContractorSource != MarkupContactSource.None;

        // Picker-slot flags: these sources (Architect/Developer/Contractor) reference a
        // distinct job contact. They stay editable until a contact is chosen (empty picker is a
        // valid state) unlike the auto-populated My Company source.
        public bool IsEstimatorJobSlot => IsJobSlot(EstimatorSource);
        public bool IsContractorJobSlot => IsJobSlot(ContractorSource);

        /// <summary>
        /// True for exactly the three sources backed by a contact slot on the job. None and
        /// MyCompany return false.
        /// </summary>
        private static bool IsJobSlot(MarkupContactSource source)
        {
            return source == MarkupContactSource.Architect
                || source == MarkupContactSource.Developer
                || source == MarkupContactSource.Contractor;
        }

        /// <summary>
        /// Reads or writes the job's contact for whichever slot the estimator currently points at.
        /// For None or My Company the getter returns null and the setter does nothing, because
        /// AssignJobContactToSlot rejects non-slot sources.
        /// </summary>
        public Contact SelectedEstimatorJobContact
        {
            get => GetJobContact(EstimatorSource);
            set => AssignJobContactToSlot(EstimatorSource, value);
        }

        /// <summary>
        /// Same as the estimator picker, keyed on the contractor's current source.
        /// </summary>
        public Contact SelectedContractorJobContact
        {
            get => GetJobContact(ContractorSource);
            set => AssignJobContactToSlot(ContractorSource, value);
        }

        /// <summary>
        /// Switching to None keeps the linked values in the fields, because the None branch of the
        /// setter neither populates nor clears. The user is left with an editable copy of the
        /// contact's details.
        /// </summary>
        public DelegateCommand CopyEstimatorToManualCommand =>
            _copyEstimatorToManualCommand
                ??= new DelegateCommand(() => EstimatorSource = MarkupContactSource.None);

        public DelegateCommand CopyContractorToManualCommand =>
            _copyContractorToManualCommand
                ??= new DelegateCommand(() => ContractorSource = MarkupContactSource.None);

        /// <summary>
        /// The command parameter names the slot to fill. AddContact ignores a null parameter and
        /// any source that is not a job slot.
        /// </summary>
        public DelegateCommand<MarkupContactSource?> AddContactCommand =>
            _addContactCommand
                ??= new DelegateCommand<MarkupContactSource?>(AddContact);

        /// <summary>
        /// Creates a contact through the ContactItemView dialog and assigns it to the given job
        /// slot. Only a ContactViewModel result counts; any other result, such as a closed dialog,
        /// ends the method with no change. The new contact joins Contacts, and the slot assignment
        /// also saves the job. Any exception becomes an error toast instead of going to the error
        /// logger.
        /// </summary>
        private void AddContact(MarkupContactSource? slot)
        {
            // The pattern match rejects a null parameter. None and MyCompany are rejected too,
            // since they have no job slot to fill.
            if (slot is not MarkupContactSource source || !IsJobSlot(source)) return;

            try
            {
                // The request is in Create mode with no existing contact, so the dialog opens
                // blank.
                var parameters = new NavigationParameters
                {
                    { "request", new ContactItemViewNavigationRequest(ModificationMode.Create, null) }
                };

                var result = WindowManager.ShowDialog("ContactItemView", parameters);

                if (result is not ContactViewModel newContactViewModel) return;
                Contact newContact = newContactViewModel.ToModel();
                // The contact is added to Contacts before the assignment, so the pickers' item
                // list already holds the instance the slot is about to reference.
                Contacts.Add(newContact);
                AssignJobContactToSlot(source, newContact);
            }
            catch (Exception e)
            {
                QuickToaster?.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Refills both option lists from the current job and the My Company contact, so the
        /// contacts in the options follow slot changes. It is called from the constructor, after
        /// every slot assignment, after contacts load and in LoadItems, where it runs before any
        /// saved source is resolved against the lists.
        /// </summary>
        private void RebuildContactOptions(
            [CallerMemberName] string caller = "")
        {
            Job job = _appService.Job;
            Contact myCompany = _userSettingsService.MyCompanyContact;

            // Snapshot the current sources, rebuild the option lists, then re-raise the
            // source properties so the user's selection survives refreshes.
            MarkupContactSource savedEstimatorSource = _estimatorSource;
            MarkupContactSource savedContractorSource = _contractorSource;

            // Estimator and Contractor editors use the same list.
            EstimatorContactOptions.Clear();
            ContractorContactOptions.Clear();
            foreach (MarkupContactOption option in BuildContactOptions(myCompany, job))
            {
                EstimatorContactOptions.Add(option);
                // The contractor list gets its own option instances with the same source, label
                // and contact, so the two combo boxes do not share item objects.
                ContractorContactOptions.Add(new MarkupContactOption(
                    option.Source,
                    option.Label,
                    option.Contact));
            }

            // Nothing in this method assigns the source fields, so a difference here can only come
            // from code reacting to the collection changes, such as a bound setter. The saved
            // value goes straight into the field, bypassing the setter so no fields are
            // repopulated or blanked, and the dependent flags are raised by hand.
            if (_estimatorSource != savedEstimatorSource)
            {
                _estimatorSource = savedEstimatorSource;
                RaisePropertyChanged(nameof(IsEstimatorEditable));
                RaisePropertyChanged(nameof(IsEstimatorContactLinked));
                RaisePropertyChanged(nameof(IsEstimatorJobSlot));
                RaisePropertyChanged(nameof(SelectedEstimatorJobContact));
            }
            // Raised whether or not the source changed, so the combo box reselects the matching
            // item in the freshly filled list.
            RaisePropertyChanged(nameof(EstimatorSource));

            if (_contractorSource != savedContractorSource)
            {
                _contractorSource = savedContractorSource;
                RaisePropertyChanged(nameof(IsContractorEditable));
                RaisePropertyChanged(nameof(IsContractorContactLinked));
                RaisePropertyChanged(nameof(IsContractorJobSlot));
                RaisePropertyChanged(nameof(SelectedContractorJobContact));
            }
            RaisePropertyChanged(nameof(ContractorSource));
        }

        /// <summary>
        /// Yields five options in a fixed order: Custom Entry, My Company, then the three job
        /// slots. With no job open the slot contacts are null, and a missing My Company contact
        /// stays null, but every option is still listed.
        /// </summary>
        private static IEnumerable<MarkupContactOption> BuildContactOptions(
            Contact myCompany,
            Job job)
        {
            yield return new MarkupContactOption(MarkupContactSource.None, "Custom Entry", null);
            yield return new MarkupContactOption(MarkupContactSource.MyCompany, "My Company", myCompany);
            yield return new MarkupContactOption(MarkupContactSource.Architect, "Architect", job?.Architect);
            yield return new MarkupContactOption(MarkupContactSource.Developer, "Developer", job?.Developer);
            yield return new MarkupContactOption(MarkupContactSource.Contractor, "Contractor", job?.Contractor);
        }

        private static Contact FindContact(
            ObservableCollection<MarkupContactOption> options,
            MarkupContactSource source)
        {
            // None never maps to a contact, even if an option with that source carried one.
            if (source == MarkupContactSource.None) return null;
            foreach (var option in options)
            {
                // The first matching option wins. BuildContactOptions yields each source once, so
                // there is at most one match.
                if (option.Source == source) return option.Contact;
            }

            return null;
        }

        /// <summary>
        /// Searches the estimator list only. Both lists are built from the same options, so the
        /// answer holds for the contractor editor too.
        /// </summary>
        private bool HasContactForSource(MarkupContactSource? source)
        {
            if (source is null or MarkupContactSource.None) return false;
            return FindContact(EstimatorContactOptions, source.Value) is not null;
        }

        /// <summary>
        /// Turns a saved source into one the editors can show. Example: a saved MyCompany with no
        /// company contact in user settings becomes None, which is Custom Entry. A saved Developer
        /// stays Developer even when the job has no developer assigned.
        /// </summary>
        private MarkupContactSource ResolveRestoredSource(MarkupContactSource? source)
        {
            if (source is null or MarkupContactSource.None) return MarkupContactSource.None;

            // job-slot sources (Architect/Developer/Contractor) stay valid even with no
            // contact assigned yet -- the picker is expected to load as selectable-but-empty,
            // not reset to Manual.
            if (IsJobSlot(source.Value)) return source.Value;

            if (!HasContactForSource(source.Value)) return MarkupContactSource.None;

            return source.Value;
        }

        /// <summary>
        /// Copies the contact's five values into the estimator properties. Each setter writes
        /// _summary and recalculates, so the summary and the UI update field by field.
        /// </summary>
        private void PopulateEstimatorFromContact(Contact c)
        {
            CompanyName = c.CompanyName;
            EstimatorName = c.Name;
            Address = c.Address;
            Phone = c.Phone;
            EstimatorEmail = c.Email;
        }

        private void PopulateContractorFromContact(Contact c)
        {
            ContractorCompanyName = c.CompanyName;
            ContractorName = c.Name;
            ContractorAddress = c.Address;
            ContractorPhone = c.Phone;
            ContractorEmail = c.Email;
        }

        /// <summary>
        /// Writes empty strings rather than null into both the properties and the summary.
        /// </summary>
        private void ClearEstimatorFields()
        {
            CompanyName = string.Empty;
            EstimatorName = string.Empty;
            Address = string.Empty;
            Phone = string.Empty;
            EstimatorEmail = string.Empty;
        }

        private void ClearContractorFields()
        {
            ContractorCompanyName = string.Empty;
            ContractorName = string.Empty;
            ContractorAddress = string.Empty;
            ContractorPhone = string.Empty;
            ContractorEmail = string.Empty;
        }

        // ------------------------------------------------------------------
        // Picker helpers (job slots)
        // ------------------------------------------------------------------

        private Contact GetJobContact(MarkupContactSource source)
        {
            // Reads the slot straight from the current job on every call, so it reflects
            // assignments made anywhere. With no job open, or for a non-slot source, it returns
            // null.
            Job job = _appService.Job;
            if (job == null) return null;
            return source switch
            {
                MarkupContactSource.Architect => job.Architect,
                MarkupContactSource.Developer => job.Developer,
                MarkupContactSource.Contractor => job.Contractor,
                _ => null,
            };
        }

        /// <summary>
        /// Stores a contact, or null, in a job slot, rebuilds the options, refreshes any editor
        /// linked to that slot and saves the job in the background. A non-slot source, or no open
        /// job, leaves everything unchanged.
        /// </summary>
        private void AssignJobContactToSlot(MarkupContactSource source, Contact contact)
        {
            if (!IsJobSlot(source)) return;
            Job job = _appService.Job;
            if (job == null) return;

            switch (source)
            {
                case MarkupContactSource.Architect: job.Architect = contact; break;
                case MarkupContactSource.Developer: job.Developer = contact; break;
                case MarkupContactSource.Contractor: job.Contractor = contact; break;
            }

            // The rebuild comes before the populate step, so FindContact and the combo boxes see
            // the new contact.
            RebuildContactOptions();

            // If this slot is the active source for its editor, push the new value into
            // the flat summary fields so the UI and report bindings stay consistent.
            if (EstimatorSource == source && contact != null)
            {
                PopulateEstimatorFromContact(contact);
            }
            // Both checks run, so an estimator and a contractor linked to the same slot are
            // refreshed together. A null contact clears the slot but leaves the field text as it
            // was.
            if (ContractorSource == source && contact != null)
            {
                PopulateContractorFromContact(contact);
            }

            // Both pickers are raised because either editor may be showing this slot.
            RaisePropertyChanged(nameof(SelectedEstimatorJobContact));
            RaisePropertyChanged(nameof(SelectedContractorJobContact));

            // Not awaited. PersistJobAsync logs its own failures, so the UI carries on while the
            // patch runs.
            _ = PersistJobAsync();
        }

        /// <summary>
        /// Sends the whole current job through the job patch client. A missing job is a silent
        /// no-op, and any failure goes to the error logger.
        /// </summary>
        private async Task PersistJobAsync()
        {
            try
            {
                Job job = _appService.Job;
                if (job == null) return;
                await _apiClient.JobPatchClient.UpdateJob(job);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Fetches every contact, relinks the job's three slots to instances from that list,
        /// republishes Contacts and the options, and refreshes linked fields with the contacts'
        /// current data. It stops quietly when the API returns null or no job is open; other
        /// failures are logged.
        /// </summary>
        private async Task LoadContactsAsync()
        {
            try
            {
                var all = await _apiClient.Contacts.GetAllContactsAsync();
                if (all == null) return;

                Job job = _appService.Job;
                if (job == null) return;

                // Reconnect job's job-contact slots to canonical Contact instances so picker
                // ComboBoxes show the right value and edits propagate to the shared contact list.
                List<Contact> allList = all.ToList();
                job.Architect = ResolveContact(job.Architect, allList);
                job.Developer = ResolveContact(job.Developer, allList);
                job.Contractor = ResolveContact(job.Contractor, allList);

                // Clearing and re-adding keeps the same ObservableCollection instance the views
                // are bound to.
                Contacts.Clear();
                foreach (Contact c in allList)
                    Contacts.Add(c);

                RebuildContactOptions();

                // pick up fresh field values for whichever slot is currently in link mode
                if (EstimatorSource != MarkupContactSource.None)
                {
                    // Only a found contact repopulates. A linked job slot that is still empty
                    // keeps its current text here.
                    Contact c = FindContact(EstimatorContactOptions, EstimatorSource);
                    if (c != null) PopulateEstimatorFromContact(c);
                }
                if (ContractorSource != MarkupContactSource.None)
                {
                    Contact c = FindContact(ContractorContactOptions, ContractorSource);
                    if (c != null) PopulateContractorFromContact(c);
                }

                // Raised last, after the slots hold the relinked instances, so the pickers read
                // the instances that Contacts now contains.
                RaisePropertyChanged(nameof(SelectedEstimatorJobContact));
                RaisePropertyChanged(nameof(SelectedContractorJobContact));
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        private static Contact ResolveContact(
            Contact jobContact,
            List<Contact> all)
        {
            // An empty slot stays empty and adds nothing to the list.
            if (jobContact == null) return null;

            // Reconcile the job's copy with the canonical list: prefer the matching entry
            // so edits on either path land on the same in-memory object. Falls back to the
            // job's copy (added to the list) if the id isn't present.
            Contact match = all.FirstOrDefault(c => c.Id == jobContact.Id);
            // Example: a job architect whose id matches a fetched contact returns the fetched
            // object. If no fetched contact has that id, the job's own object is appended to the
            // list and returned, so it still shows up in Contacts.
            if (match != null) return match;

            all.Add(jobContact);
            return jobContact;
        }

        // Splits a multi-line address into three flat fields:
        //   index-0 line -> Line1
        //   index-1 line -> Line2
        //   index 2..N   -> City (joined with ", ")

        internal static (string Line1, string Line2, string City) SplitAddressForDefaults(string address)
        {
            // Splits on CRLF or LF. Examples: four lines A, B, C and D give (A, B, "C, D"). Lines
            // A, empty and C give (A, null, C). A single line gives (A, null, null). Null or empty
            // input gives three nulls.
            if (string.IsNullOrEmpty(address)) return (null, null, null);

            string[] lines = address.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string line1 = lines.Length > 0 ? NullIfEmpty(lines[0]) : null;
            string line2 = lines.Length > 1 ? NullIfEmpty(lines[1]) : null;
            string city = lines.Length > 2
                ? NullIfEmpty(string.Join(", ", lines.Skip(2)))
                : null;
            return (line1, line2, city);
        }

        // Stitches the three flat fields into a single multi-line address. Drops
        // empty/blank values so no stray blank lines are stored. Returns null when
        // all three are empty.
        internal static string JoinAddressFromDefaults(string line1, string line2, string city)
        {
            // Example: ("A", "  ", "C") gives A and C on two CRLF-separated lines. Whitespace-only
            // parts are dropped entirely, but the parts that remain are not trimmed.
            string joined = string.Join(
                "\r\n",
                new[] { line1, line2, city }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return joined.Length == 0 ? null : joined;
        }

        /// <summary>
        /// Only null or an empty string becomes null; whitespace-only text is kept as it is.
        /// </summary>
        private static string NullIfEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;

        /// <summary>
        /// Rebuilt in place by RebuildContactOptions rather than replaced, so bindings stay
        /// attached.
        /// </summary>
        public ObservableCollection<MarkupContactOption> EstimatorContactOptions { get; } = new();
        public ObservableCollection<MarkupContactOption> ContractorContactOptions { get; } = new();
        /// <summary>
        /// Holds every contact from the API, plus any job slot contact missing from that list and
        /// any contact created through AddContact.
        /// </summary>
        public ObservableCollection<Contact> Contacts { get; } = new();

        /// <summary>
        /// Captured once when the view model is created, so it does not roll over while the editor
        /// stays open.
        /// </summary>
        public DateTime Today { get; set; } = DateTime.Now.Date;

        // Private field to hold the MarkupSummary object
        private MarkupSummary _summary = new MarkupSummary();

        /// <summary>
        /// Bound mirror of the team's configuration list, refilled by RefreshConfigurationList. The
        /// list inside _teamSettings is the one that gets saved.
        /// </summary>
        public ObservableCollection<MarkupConfiguration> MarkupConfigurations { get; } = new();

        /// <summary>
        /// Rows grouped by category for the three grids. They reach _summary only when
        /// SyncAdjustmentLines runs.
        /// </summary>
        public ObservableCollection<MarkupAdjustmentLineViewModel> MetalAdjustmentLines { get; } = new();
        public ObservableCollection<MarkupAdjustmentLineViewModel> GlassAdjustmentLines { get; } = new();
        public ObservableCollection<MarkupAdjustmentLineViewModel> LaborAdjustmentLines { get; } = new();

        private MarkupConfiguration _selectedMarkupConfiguration;
        /// <summary>
        /// Stays null until LoadMarkupConfigurationsAsync succeeds. Save, Save As and Delete return
        /// early while it is null.
        /// </summary>
        private FendeVio.Models.TeamWbpSettings _teamSettings;

        /// <summary>
        /// Stores the services and builds the contact options once, so the combo boxes have items
        /// before any job is loaded.
        /// </summary>
        public MarkupViewModel(
            IMessageDialog messageDialog,
            IAppService appService,
            IUserSettingsService userSettingsService,
            IApiClient apiClient,
            IReportService reportService,
            IErrorLogger errorLogger,
            IErrorListService errorListService,
            IReportReadinessService reportReadinessService,
            IMarkupCalculator markupCalculator,
            IMarkupInputBuilder markupInputBuilder,
            IEditorPermissionContext editorPermissionContext,
            IExportService exportService,
            ILocalUserSettingsService localUserSettingsService)
        {
            _messageDialog = messageDialog;
            _appService = appService;
            _userSettingsService = userSettingsService;
            _apiClient = apiClient;
            _reportService = reportService;
            _errorLogger = errorLogger;
            _errorListService = errorListService;
            _reportReadinessService = reportReadinessService;
            _markupCalculator = markupCalculator;
            _markupInputBuilder = markupInputBuilder;
            _editorPermissionContext = editorPermissionContext;
            _exportService = exportService;
            _localUserSettingsService = localUserSettingsService;
            RebuildContactOptions();
        }

        /// <summary>
        /// Reads the job directly, with no null check, so it throws if no job is open.
        /// </summary>
        public string JobName => _appService.Job.Name;

        private string _headingTitle;
        /// <summary>
        /// Header and contact setters share one pattern: store the field, copy it into _summary,
        /// raise the change, then recalculate. They have no equality check, so writing the same
        /// value still recalculates unless CalculatingIsSuspended is set.
        /// </summary>
        public string HeadingTitle
        {
            get { return _headingTitle; }
            set
            {
                _headingTitle = value;
                _summary.Title = value;
                RaisePropertyChanged(nameof(HeadingTitle));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _companyName;
        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                _summary.CompanyName = value;
                RaisePropertyChanged(nameof(CompanyName));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _estimatorName;
        public string EstimatorName
        {
            get { return _estimatorName; }
            set
            {
                _estimatorName = value;
                _summary.EstimatorName = value;
                RaisePropertyChanged(nameof(EstimatorName));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _address;
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                _summary.Address = value;
                RaisePropertyChanged(nameof(Address));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _phone;
        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                _summary.Phone = value;
                RaisePropertyChanged(nameof(Phone));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _estimatorEmail;
        public string EstimatorEmail
        {
            get { return _estimatorEmail; }
            set
            {
                _estimatorEmail = value;
                _summary.EstimatorEmail = value;
                RaisePropertyChanged(nameof(EstimatorEmail));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _contractorCompanyName;
        public string ContractorCompanyName
        {
            get { return _contractorCompanyName; }
            set
            {
                _contractorCompanyName = value;
                _summary.ContractorCompanyName = value;
                RaisePropertyChanged(nameof(ContractorCompanyName));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _contractorName;
        public string ContractorName
        {
            get { return _contractorName; }
            set
            {
                _contractorName = value;
                _summary.ContractorName = value;
                RaisePropertyChanged(nameof(ContractorName));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _contractorAddress;
        public string ContractorAddress
        {
            get { return _contractorAddress; }
            set
            {
                _contractorAddress = value;
                _summary.ContractorAddress = value;
                RaisePropertyChanged(nameof(ContractorAddress));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _contractorPhone;
        public string ContractorPhone
        {
            get { return _contractorPhone; }
            set
            {
                _contractorPhone = value;
                _summary.ContractorPhone = value;
                RaisePropertyChanged(nameof(ContractorPhone));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _contractorEmail;
        public string ContractorEmail
        {
            get { return _contractorEmail; }
            set
            {
                _contractorEmail = value;
                _summary.ContractorEmail = value;
                RaisePropertyChanged(nameof(ContractorEmail));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Dates go into the summary unchanged. WorkStartDate and WorkEndDate land in the summary's
        /// StartDate and EndDate.
        /// </summary>
        private DateTime? _bidDate;
        public DateTime? BidDate
        {
            get { return _bidDate; }
            set
            {
                _bidDate = value;
                _summary.BidDate = value;
                RaisePropertyChanged(nameof(BidDate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private DateTime? _workStartDate;
        public DateTime? WorkStartDate
        {
            get { return _workStartDate; }
            set
            {
                _workStartDate = value;
                _summary.StartDate = value;
                RaisePropertyChanged(nameof(WorkStartDate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private DateTime? _workEndDate;
        public DateTime? WorkEndDate
        {
            get { return _workEndDate; }
            set
            {
                _workEndDate = value;
                _summary.EndDate = value;
                RaisePropertyChanged(nameof(WorkEndDate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private DateTime? _validUntil;
        public DateTime? ValidUntil
        {
            get { return _validUntil; }
            set
            {
                _validUntil = value;
                _summary.ValidUntil = value;
                RaisePropertyChanged(nameof(ValidUntil));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private DateTime? _paymentDueBy;
        public DateTime? PaymentDueBy
        {
            get { return _paymentDueBy; }
            set
            {
                _paymentDueBy = value;
                _summary.PaymentDueBy = value;
                RaisePropertyChanged(nameof(PaymentDueBy));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// When the summary has no quote string, UpdateViewModelFromSummary fills this from the
        /// numeric quote number, and the setter then writes that text into the summary.
        /// </summary>
        private string _quoteString;
        public string QuoteString
        {
            get { return _quoteString; }
            set
            {
                _quoteString = value;
                _summary.QuoteString = value;
                RaisePropertyChanged(nameof(QuoteString));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _sectionsBid;
        public string SectionsBid
        {
            get { return _sectionsBid; }
            set
            {
                _sectionsBid = value;
                _summary.SectionsBid = value;
                RaisePropertyChanged(nameof(SectionsBid));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                _summary.Notes = value;
                RaisePropertyChanged(nameof(Notes));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _exclusions;
        public string Exclusions
        {
            get { return _exclusions; }
            set
            {
                _exclusions = value;
                _summary.Exclusions = value;
                RaisePropertyChanged(nameof(Exclusions));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Display text of the summary's stock material total in currency format. The setter writes
        /// nothing into the summary, so the recalculation it triggers sees no new input.
        /// </summary>
        private string _stockMaterial = string.Empty;

        /// <summary>
        /// Stock Material property to set markup summary values.
        /// </summary>
        public string StockMaterial
        {
            get { return _stockMaterial; }
            set
            {
                SetProperty(ref _stockMaterial, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// The user's own stock material amount, stored as UserStockMaterialTotal next to the
        /// computed StockMaterialTotal. How the two are combined is left to the calculator.
        /// </summary>
        private decimal _userStockMaterial = decimal.Zero;

        /// <summary>
        /// Stock Material property to set markup summary values.
        /// </summary>
        public decimal UserStockMaterial
        {
            get { return _userStockMaterial; }
            set
            {
                _userStockMaterial = value;
                _summary.UserStockMaterialTotal = value;
                RaisePropertyChanged(nameof(UserStockMaterial));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Mirror of the summary's base fabrication figure, set from UpdateViewModelFromSummary.
        /// The setter leaves the summary alone.
        /// </summary>
        private decimal _fabrication = decimal.Zero;

        /// <summary>
        /// Fabrication property to set markup summary values
        /// </summary>
        public decimal Fabrication
        {
            get { return _fabrication; }
            set
            {
                SetProperty(ref _fabrication, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userFabrication = decimal.Zero;

        /// <summary>
        /// User Fabrication property to set markup summary values
        /// </summary>
        public decimal UserFabrication
        {
            get { return _userFabrication; }
            set
            {
                _userFabrication = value;
                _summary.UserFabrication = value;
                RaisePropertyChanged(nameof(UserFabrication));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _miscMaterial = string.Empty;

        /// <summary>
        /// MiscMaterial property to set markup summary values.
        /// </summary>
        public string MiscMaterial
        {
            get { return _miscMaterial; }
            set
            {
                SetProperty(ref _miscMaterial, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userMiscMaterial = decimal.Zero;

        /// <summary>
        /// MiscMaterial property to set markup summary values.
        /// </summary>
        public decimal UserMiscMaterial
        {
            get { return _userMiscMaterial; }
            set
            {
                _userMiscMaterial = value;
                _summary.UserMiscMaterialTotal = value;
                RaisePropertyChanged(nameof(UserMiscMaterial));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _doorMaterial = string.Empty;

        /// <summary>
        /// DoorMaterial property to set markup summary values.
        /// </summary>
        public string DoorMaterial
        {
            get { return _doorMaterial; }
            set
            {
                SetProperty(ref _doorMaterial, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userDoorMaterial = decimal.Zero;

        /// <summary>
        /// DoorMaterial property to set markup summary values.
        /// </summary>
        public decimal UserDoorMaterial
        {
            get { return _userDoorMaterial; }
            set
            {
                _userDoorMaterial = value;
                _summary.UserDoorMaterialTotal = value;
                RaisePropertyChanged(nameof(UserDoorMaterial));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Numeric mirror of the summary's glass material, set from UpdateViewModelFromSummary; the
        /// setter does not write it back.
        /// </summary>
        private decimal _glassMaterial = decimal.Zero;

        /// <summary>
        /// GlassMaterial property to set markup summary values.
        /// </summary>
        public decimal GlassMaterial
        {
            get { return _glassMaterial; }
            set
            {
                SetProperty(ref _glassMaterial, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userGlassMaterial = decimal.Zero;

        /// <summary>
        /// GlassMaterial property to set markup summary values.
        /// </summary>
        public decimal UserGlassMaterial
        {
            get { return _userGlassMaterial; }
            set
            {
                _userGlassMaterial = value;
                _summary.UserGlassMaterial = value;
                RaisePropertyChanged(nameof(UserGlassMaterial));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Unlike TotalMaterial, this setter copies into the summary. UpdateViewModelFromSummary
        /// sets it from the summary's own value while suspended, so the summary changes only when
        /// something else assigns it.
        /// </summary>
        private decimal _materialSubtotal = decimal.Zero;

        /// <summary>
        /// MaterialSubtotal property to set markup summary values.
        /// </summary>
        public decimal MaterialSubtotal
        {
            get { return _materialSubtotal; }
            set
            {
                _materialSubtotal = value;
                _summary.MaterialSubtotal = value;
                RaisePropertyChanged(nameof(MaterialSubtotal));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _totalMaterial = decimal.Zero;

        /// <summary>
        /// TotalMaterial property to set markup summary values.
        /// </summary>
        public decimal TotalMaterial
        {
            get { return _totalMaterial; }
            set
            {
                SetProperty(ref _totalMaterial, value);
                RaisePropertyChanged(nameof(TotalMaterial));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Display mirror. The summary's JobLabor comes from the calculator result, not from this
        /// setter.
        /// </summary>
        private decimal jobLabor = decimal.Zero;

        /// <summary>
        /// JobLabor property to set markup summary values.
        /// </summary>
        public decimal JobLabor
        {
            get { return jobLabor; }
            set
            {
                SetProperty(ref jobLabor, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Formatted text fields such as this one are outputs: SetProperty only, with no summary
        /// write and no recalculation.
        /// </summary>
        private string _totalLabor = string.Empty;

        /// <summary>
        /// TotalLabor property to set markup summary values.
        /// </summary>
        public string TotalLabor
        {
            get { return _totalLabor; }
            set { SetProperty(ref _totalLabor, value); }
        }

        private string _totalOutsideCosts = string.Empty;

        /// <summary>
        /// TotalOutsideCosts property to set markup summary values.
        /// </summary>
        public string TotalOutsideCosts
        {
            get { return _totalOutsideCosts; }
            set
            {
                SetProperty(ref _totalOutsideCosts, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Besides its own change, it notifies TotalSurcharge. The value of TotalSurcharge is set
        /// separately, in UpdateViewModelFromSummary.
        /// </summary>
        private string _metalSurcharge = string.Empty;

        /// <summary>
        /// MetalSurcharge property to set markup summary values.
        /// </summary>
        public string MetalSurcharge
        {
            get { return _metalSurcharge; }
            set
            {
                SetProperty(ref _metalSurcharge, value);
                RaisePropertyChanged(nameof(TotalSurcharge));
            }
        }

        /// <summary>
        /// Rate setters copy into the summary and recalculate. SetProperty skips the notification
        /// when the value is unchanged, but the copy and the recalculation still run.
        /// </summary>
        private decimal _metalSurchargeRate = decimal.Zero;

        /// <summary>
        /// MetalSurchargeRate property to set markup summary values.
        /// </summary>
        public decimal MetalSurchargeRate
        {
            get { return _metalSurchargeRate; }
            set
            {
                SetProperty(ref _metalSurchargeRate, value);
                _summary.MetalSurchargeRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _glassSurcharge = string.Empty;

        /// <summary>
        /// GlassSurcharge property to set markup summary values.
        /// </summary>
        public string GlassSurcharge
        {
            get { return _glassSurcharge; }
            set
            {
                SetProperty(ref _glassSurcharge, value);
                RaisePropertyChanged(nameof(TotalSurcharge));
            }
        }

        private decimal _glassSurchargeRate = decimal.Zero;

        /// <summary>
        /// GlassSurchargeRate property to set markup summary values.
        /// </summary>
        public decimal GlassSurchargeRate
        {
            get { return _glassSurchargeRate; }
            set
            {
                SetProperty(ref _glassSurchargeRate, value);
                _summary.GlassSurchargeRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// This rate lands in MetalAndMiscMarkupRate, the value copied into the stock, entrances
        /// and miscellaneous rates when their overrides are switched on.
        /// </summary>
        private decimal _metalMiscMarkupRate = decimal.Zero;

        /// <summary>
        /// MetalMiscMarkupRate property to set markup summary values.
        /// </summary>
        public decimal MetalMiscMarkupRate
        {
            get { return _metalMiscMarkupRate; }
            set
            {
                SetProperty(ref _metalMiscMarkupRate, value);
                _summary.MetalAndMiscMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _metalMiscMarkup = string.Empty;

        /// <summary>
        /// MetalMiscMarkup property to set markup summary values.
        /// </summary>
        public string MetalMiscMarkup
        {
            get { return _metalMiscMarkup; }
            set { SetProperty(ref _metalMiscMarkup, value); }
        }

        private string _metalMiscMarkupTaxTotal = string.Empty;

        /// <summary>
        /// MetalMiscMarkupTaxTotal property to set markup summary values.
        /// </summary>
        public string MetalMiscMarkupTaxTotal
        {
            get { return _metalMiscMarkupTaxTotal; }
            set { SetProperty(ref _metalMiscMarkupTaxTotal, value); }
        }

        private decimal _glassMarkupRate = decimal.Zero;

        /// <summary>
        /// GlassMarkupRate property to set markup summary values.
        /// </summary>
        public decimal GlassMarkupRate
        {
            get { return _glassMarkupRate; }
            set
            {
                SetProperty(ref _glassMarkupRate, value);
                _summary.GlassMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Raises TotalMarkup, whose value is set only in UpdateViewModelFromSummary.
        /// </summary>
        private string _glassMarkup = string.Empty;

        /// <summary>
        /// GlassMarkup property to set markup summary values.
        /// </summary>
        public string GlassMarkup
        {
            get { return _glassMarkup; }
            set
            {
                SetProperty(ref _glassMarkup, value);
                RaisePropertyChanged(nameof(TotalMarkup));
            }
        }

        private decimal _outsideCostsTaxRate = decimal.Zero;

        /// <summary>
        /// OutsideCostsTaxRate property to set markup summary values.
        /// </summary>
        public decimal OutsideCostsTaxRate
        {
            get { return _outsideCostsTaxRate; }
            set
            {
                SetProperty(ref _outsideCostsTaxRate, value);
                _summary.OutsideCostsTaxRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _outsideCostsMarkupRate = decimal.Zero;

        /// <summary>
        /// OutsideCostsMarkupRate property to set markup summary values.
        /// </summary>
        public decimal OutsideCostsMarkupRate
        {
            get { return _outsideCostsMarkupRate; }
            set
            {
                SetProperty(ref _outsideCostsMarkupRate, value);
                _summary.OutsideCostsMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _materialTax = string.Empty;

        /// <summary>
        /// MaterialTax property to set markup summary values.
        /// </summary>
        public string MaterialTax
        {
            get { return _materialTax; }
            set { SetProperty(ref _materialTax, value); }
        }

        private decimal _materialTaxRate = decimal.Zero;

        /// <summary>
        /// MaterialTaxRate property to set markup summary values.
        /// </summary>
        public decimal MaterialTaxRate
        {
            get { return _materialTaxRate; }
            set
            {
                SetProperty(ref _materialTaxRate, value);
                _summary.MaterialTaxRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _laborTax = string.Empty;

        /// <summary>
        /// LaborTax property to set markup summary values.
        /// </summary>
        public string LaborTax
        {
            get { return _laborTax; }
            set { SetProperty(ref _laborTax, value); }
        }

        private decimal _laborTaxRate = decimal.Zero;

        /// <summary>
        /// LaborTaxRate property to set markup summary values.
        /// </summary>
        public decimal LaborTaxRate
        {
            get { return _laborTaxRate; }
            set
            {
                SetProperty(ref _laborTaxRate, value);
                _summary.LaborTaxRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _surchargeTax = string.Empty;

        /// <summary>
        /// SurchargeTax property to set markup summary values.
        /// </summary>
        public string SurchargeTax
        {
            get { return _surchargeTax; }
            set { SetProperty(ref _surchargeTax, value); }
        }

        private decimal _surchargeTaxRate = decimal.Zero;

        /// <summary>
        /// SurchargeTaxRate property to set markup summary values.
        /// </summary>
        public decimal SurchargeTaxRate
        {
            get { return _surchargeTaxRate; }
            set
            {
                // The rate is stored on the view model and copied into the summary, which is what
                // is saved and reported.
                SetProperty(ref _surchargeTaxRate, value);
                // Like the other rate setters, this copies the value into _summary before
                // recalculating.
                _summary.SurchargeTaxRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _totalMetalCost = string.Empty;

        /// <summary>
        /// TotalMetalCost property to set markup summary values.
        /// </summary>
        public string TotalMetalCost
        {
            get { return _totalMetalCost; }
            set { SetProperty(ref _totalMetalCost, value); }
        }

        /// <summary>
        /// Unlike the other user amounts, this one is kept only on the view model; the setter
        /// writes nothing into the summary.
        /// </summary>
        private decimal _userTotalMetal = decimal.Zero;

        /// <summary>
        /// UserTotalMetal property to set markup summary values.
        /// </summary>
        public decimal UserTotalMetal
        {
            get { return _userTotalMetal; }
            set
            {
                _userTotalMetal = value;
                RaisePropertyChanged(nameof(UserTotalMetal));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _totalGlassCost = string.Empty;

        /// <summary>
        /// TotalGlassCost property to set markup summary values.
        /// </summary>
        public string TotalGlassCost
        {
            get { return _totalGlassCost; }
            set { SetProperty(ref _totalGlassCost, value); }
        }

        private string _glassMarkupTaxTotal = string.Empty;

        /// <summary>
        /// GlassMarkupTaxTotal property to set markup summary values.
        /// </summary>
        public string GlassMarkupTaxTotal
        {
            get { return _glassMarkupTaxTotal; }
            set { SetProperty(ref _glassMarkupTaxTotal, value); }
        }

        /// <summary>
        /// This rate is copied into the fabrication, installation, glazing and misc labor rates
        /// when their override flags are switched on.
        /// </summary>
        private decimal _laborMarkupRate = decimal.Zero;

        /// <summary>
        /// LaborMarkupRate property to set markup summary values.
        /// </summary>
        public decimal LaborMarkupRate
        {
            get { return _laborMarkupRate; }
            set
            {
                SetProperty(ref _laborMarkupRate, value);
                _summary.LaborMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _markupSubtotal = string.Empty;

        /// <summary>
        /// MarkupSubtotal property to set markup summary values.
        /// </summary>
        public string MarkupSubtotal
        {
            get { return _markupSubtotal; }
            set { SetProperty(ref _markupSubtotal, value); }
        }

        private string _laborSubtotal = string.Empty;

        /// <summary>
        /// LaborSubtotal property to set markup summary values.
        /// </summary>
        public string LaborSubtotal
        {
            get { return _laborSubtotal; }
            set { SetProperty(ref _laborSubtotal, value); }
        }

        private string _salesTax = string.Empty;

        /// <summary>
        /// SalesTax property to set markup summary values.
        /// </summary>
        public string SalesTax
        {
            get { return _salesTax; }
            set { SetProperty(ref _salesTax, value); }
        }
        /// <summary>
        /// Set from the summary after each calculation. The summary's value is also the dividend
        /// for PricePerSquareFoot.
        /// </summary>
        private decimal _jobGrandTotal = decimal.Zero;

        /// <summary>
        /// JobGrandTotal property to set markup summary values.
        /// </summary>
        public decimal JobGrandTotal
        {
            get { return _jobGrandTotal; }
            set { SetProperty(ref _jobGrandTotal, value); }
        }

        /// <summary>
        /// Kept only on the view model and not passed to the calculator, so the recalculation after
        /// a change does not read it.
        /// </summary>
        private decimal _userJobGrandTotal = decimal.Zero;

        /// <summary>
        /// UserJobGrandTotal property to set markup summary values.
        /// </summary>
        public decimal UserJobGrandTotal
        {
            get { return _userJobGrandTotal; }
            set
            {
                _userJobGrandTotal = value;
                RaisePropertyChanged(nameof(UserJobGrandTotal));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _installation = decimal.Zero;

        /// <summary>
        /// Installation property to set markup summary values.
        /// </summary>
        public decimal Installation
        {
            get { return _installation; }
            set
            {
                SetProperty(ref _installation, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userInstallation = decimal.Zero;

        /// <summary>
        /// User Installation property to set markup summary values.
        /// </summary>
        public decimal UserInstallation
        {
            get { return _userInstallation; }
            set
            {
                _userInstallation = value;
                _summary.UserInstallation = value;
                RaisePropertyChanged(nameof(UserInstallation));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _glazing = decimal.Zero;

        /// <summary>
        /// Glazing property to set markup summary values.
        /// </summary>
        public decimal Glazing
        {
            get { return _glazing; }
            set
            {
                SetProperty(ref _glazing, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userGlazing = decimal.Zero;

        /// <summary>
        /// User Glazing property to set markup summary values.
        /// </summary>
        public decimal UserGlazing
        {
            get { return _userGlazing; }
            set
            {
                _userGlazing = value;
                _summary.UserGlazing = value;
                RaisePropertyChanged(nameof(UserGlazing));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _miscLabor = decimal.Zero;

        /// <summary>
        /// MiscLabor property to set markup summary values.
        /// </summary>
        public decimal MiscLabor
        {
            get { return _miscLabor; }
            set
            {
                SetProperty(ref _miscLabor, value);
                CalculateAndUpdateMarkupSummary();
            }
        }

        private decimal _userMiscLabor = decimal.Zero;

        /// <summary>
        /// User MiscLabor property to set markup summary values.
        /// </summary>
        public decimal UserMiscLabor
        {
            get { return _userMiscLabor; }
            set
            {
                _userMiscLabor = value;
                _summary.UserMiscLabor = value;
                RaisePropertyChanged(nameof(UserMiscLabor));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _laborMarkup = string.Empty;

        /// <summary>
        /// LaborMarkup property to set markup summary values.
        /// </summary>
        public string LaborMarkup
        {
            get { return _laborMarkup; }
            set { SetProperty(ref _laborMarkup, value); }
        }

        private string _outsideCostsMarkup = string.Empty;

        /// <summary>
        /// OutsideCosts property to set markup summary values.
        /// </summary>
        public string OutsideCostsMarkup
        {
            get { return _outsideCostsMarkup; }
            set { SetProperty(ref _outsideCostsMarkup, value); }
        }

        private string _outsideCostsTax = string.Empty;

        /// <summary>
        /// OutsideCostsTax property to set markup summary values.
        /// </summary>
        public string OutsideCostsTax
        {
            get { return _outsideCostsTax; }
            set { SetProperty(ref _outsideCostsTax, value); }
        }

        private string _totalMiscellaneous = string.Empty;

        /// <summary>
        /// TotalMiscellaneous property to set markup summary values.
        /// </summary>
        public string TotalMiscellaneous
        {
            get { return _totalMiscellaneous; }
            set { SetProperty(ref _totalMiscellaneous, value); }
        }

        /// <summary>
        /// Plain auto-property with no change notification. OnNavigatedTo sets it to true.
        /// </summary>
        public bool IsBusy { get; set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        #region IWindowManagerAware

        /// <summary>
        /// Supplied by the host. AddContact and CancelCommand call it, so both need it assigned
        /// before they run.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        #endregion IWindowManagerAware

        #region IToasterAware

        /// <summary>
        /// Supplied through IToasterAware. QuickToaster is the only one of the three that this
        /// class uses.
        /// </summary>
        public Notifier Toaster { get; set; }
        public Notifier QuickToaster { get; set; }
        public Notifier ToasterQuickTip { get; set; }

        #endregion IToasterAware

        /// <summary>
        /// Suspends calculating during certain programmatic operations
        /// </summary>
        public bool CalculatingIsSuspended { get; private set; }


        #region CheckBoxes Being Checked
        /// <summary>
        /// Each override checkbox stores its state on the view model and in the summary, then
        /// recalculates. CalculateAndUpdateMarkupSummary also pushes a checked box into the
        /// summary, but a cleared box reaches the summary only through its setter.
        /// </summary>
        private bool _isFabricationOverrideCheckBoxChecked;

        /// <summary>
        /// Property to track if the Fabrication Override CheckBox is checked.
        /// </summary>
        public bool IsFabricationOverrideCheckBoxChecked
        {
            get { return _isFabricationOverrideCheckBoxChecked; }
            set
            {
                _isFabricationOverrideCheckBoxChecked = value;
                _summary.IsFabricationOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsFabricationOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isInstallationOverrideCheckBoxChecked;
        public bool IsInstallationOverrideCheckBoxChecked
        {
            get { return _isInstallationOverrideCheckBoxChecked; }
            set
            {
                _isInstallationOverrideCheckBoxChecked = value;
                _summary.IsInstallationOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsInstallationOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isGlazingOverrideCheckBoxChecked;
        public bool IsGlazingOverrideCheckBoxChecked
        {
            get { return _isGlazingOverrideCheckBoxChecked; }
            set
            {
                _isGlazingOverrideCheckBoxChecked = value;
                _summary.IsGlazingOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsGlazingOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isStockLengthsOverrideCheckBoxChecked = false;
        public bool IsStockLengthsOverrideCheckBoxChecked
        {
            get { return _isStockLengthsOverrideCheckBoxChecked; }
            set
            {
                _isStockLengthsOverrideCheckBoxChecked = value;
                _summary.IsStockLengthsOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsStockLengthsOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isMiscLaborOverrideCheckBoxChecked = false;
        public bool IsMiscLaborOverrideCheckBoxChecked
        {
            get { return _isMiscLaborOverrideCheckBoxChecked; }
            set
            {
                _isMiscLaborOverrideCheckBoxChecked = value;
                _summary.IsMiscLaborOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsMiscLaborOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isEntrancesOverrideCheckBoxChecked = false;
        public bool IsEntrancesOverrideCheckBoxChecked
        {
            get { return _isEntrancesOverrideCheckBoxChecked; }
            set
            {
                _isEntrancesOverrideCheckBoxChecked = value;
                _summary.IsEntrancesOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsEntrancesOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isMiscOverrideCheckBoxChecked = false;
        public bool IsMiscOverrideCheckBoxChecked
        {
            get { return _isMiscOverrideCheckBoxChecked; }
            set
            {
                _isMiscOverrideCheckBoxChecked = value;
                _summary.IsMiscOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsMiscOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isGlassOverrideCheckBoxChecked = false;
        public bool IsGlassOverrideCheckBoxChecked
        {
            get { return _isGlassOverrideCheckBoxChecked; }
            set
            {
                _isGlassOverrideCheckBoxChecked = value;
                _summary.IsGlassOverrideCheckBoxChecked = value;
                RaisePropertyChanged(nameof(IsGlassOverrideCheckBoxChecked));
                CalculateAndUpdateMarkupSummary();
            }
        }

        #endregion

        #region Markup Rate Overrides
        #region StockLengths
        /// <summary>
        /// The stock-lengths markup rate, kept in the summary as StockMarkupRate. Editing it
        /// recalculates.
        /// </summary>
        private decimal _userStockMarkupRate = decimal.Zero;

        /// <summary>
        /// User stock markup rate property to set markup summary values.
        /// </summary>
        public decimal UserStockMarkupRate
        {
            get { return _userStockMarkupRate; }
            set
            {
                SetProperty(ref _userStockMarkupRate, value);
                _summary.StockMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isStockMarkupRateOverridden;

        /// <summary>
        /// Property to track if the stock markup rate is being overridden.
        /// </summary>
        public bool IsStockMarkupRateOverridden
        {
            get { return _isStockMarkupRateOverridden; }
            set
            {
                _isStockMarkupRateOverridden = value;
                _summary.IsStockMarkupRateOverridden = value;

                // Switching the override on outside a load seeds the stock rate from the metal and
                // misc rate, so it starts equal to the base rate. Example: with
                // MetalAndMiscMarkupRate at 0.15, checking the box sets StockMarkupRate to 0.15.
                // While suspended, as when UpdateViewModelFromSummary restores a saved flag, the
                // saved rate is kept.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.StockMarkupRate = _summary.MetalAndMiscMarkupRate;
                }
                RaisePropertyChanged(nameof(IsStockMarkupRateOverridden));
                // The field behind UserStockMarkupRate has not changed yet. The recalculation
                // below runs UpdateViewModelFromSummary, which writes the seeded summary rate back
                // into it.
                RaisePropertyChanged(nameof(UserStockMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private string _stockMarkupTotal = string.Empty;

        /// <summary>
        /// StockMarkupTotal property to set markup summary values.
        /// </summary>
        public string StockMarkupTotal
        {
            get { return _stockMarkupTotal; }
            set { SetProperty(ref _stockMarkupTotal, value); }
        }
        #endregion StockLengths

        #region Entrances
        private decimal _userEntrancesMarkupRate;

        /// <summary>
        /// User entrances markup rate property to set markup summary values.
        /// </summary>
        public decimal UserEntrancesMarkupRate
        {
            get { return _userEntrancesMarkupRate; }
            set
            {
                SetProperty(ref _userEntrancesMarkupRate, value);
                _summary.EntrancesMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isEntrancesMarkupRateOverridden;

        /// <summary>
        /// Property to track if the entrances markup rate is being overridden.
        /// </summary>
        public bool IsEntrancesMarkupRateOverridden
        {
            get { return _isEntrancesMarkupRateOverridden; }
            set
            {
                _isEntrancesMarkupRateOverridden = value;
                _summary.IsEntrancesMarkupRateOverridden = value;
                // Same seeding as the stock rate, from the metal and misc rate.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.EntrancesMarkupRate = _summary.MetalAndMiscMarkupRate; ;
                }
                RaisePropertyChanged(nameof(IsEntrancesMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserEntrancesMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _entrancesMarkupTotal = string.Empty;

        /// <summary>
        /// EntrancesMarkupTotal property to set markup summary values.
        /// </summary>
        public string EntrancesMarkupTotal
        {
            get { return _entrancesMarkupTotal; }
            set { SetProperty(ref _entrancesMarkupTotal, value); }
        }
        #endregion Entrances

        #region Miscellaneous
        private decimal _userMiscMarkupRate;

        /// <summary>
        /// User miscellaneous markup rate property to set markup summary values.
        /// </summary>
        public decimal UserMiscMarkupRate
        {
            get { return _userMiscMarkupRate; }
            set
            {
                SetProperty(ref _userMiscMarkupRate, value);
                _summary.MiscMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isMiscMarkupRateOverridden;

        /// <summary>
        /// Property to track if the miscellaneous markup rate is being overridden.
        /// </summary>
        public bool IsMiscMarkupRateOverridden
        {
            get { return _isMiscMarkupRateOverridden; }
            set
            {
                _isMiscMarkupRateOverridden = value;
                _summary.IsMiscMarkupRateOverridden = value;
                // Same seeding again, from the metal and misc rate.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.MiscMarkupRate = _summary.MetalAndMiscMarkupRate; ;
                }
                RaisePropertyChanged(nameof(IsMiscMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserMiscMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _miscMarkupTotal = string.Empty;

        /// <summary>
        /// MiscMarkupTotal property to set markup summary values.
        /// </summary>
        public string MiscMarkupTotal
        {
            get { return _miscMarkupTotal; }
            set { SetProperty(ref _miscMarkupTotal, value); }
        }
        #endregion Miscellaneous

        #region Fabrication
        private decimal _userFabricationMarkupRate = decimal.Zero;

        /// <summary>
        /// User Fabrication markup rate property to set markup summary values.
        /// </summary>
        public decimal UserFabricationMarkupRate
        {
            get { return _userFabricationMarkupRate; }
            set
            {
                SetProperty(ref _userFabricationMarkupRate, value);
                _summary.FabricationMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isFabricationMarkupRateOverridden;

        /// <summary>
        /// Property to track if the Fabrication markup rate is being overridden.
        /// </summary>
        public bool IsFabricationMarkupRateOverridden
        {
            get { return _isFabricationMarkupRateOverridden; }
            set
            {
                _isFabricationMarkupRateOverridden = value;
                _summary.IsFabricationMarkupRateOverridden = value;
                // Labor-side overrides seed from LaborMarkupRate instead. Example: with
                // LaborMarkupRate at 0.20, checking the box makes 0.20 the fabrication rate.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.FabricationMarkupRate = _summary.LaborMarkupRate;
                }
                RaisePropertyChanged(nameof(IsFabricationMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserFabricationMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _fabricationMarkupTotal = string.Empty;

        /// <summary>
        /// FabricationMarkupTotal property to set markup summary values.
        /// </summary>
        public string FabricationMarkupTotal
        {
            get { return _fabricationMarkupTotal; }
            set { SetProperty(ref _fabricationMarkupTotal, value); }
        }
        #endregion Fabrication

        #region Installation
        private decimal _userInstallationMarkupRate = decimal.Zero;

        /// <summary>
        /// User Installation markup rate property to set markup summary values.
        /// </summary>
        public decimal UserInstallationMarkupRate
        {
            get { return _userInstallationMarkupRate; }
            set
            {
                SetProperty(ref _userInstallationMarkupRate, value);
                _summary.InstallationMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isInstallationMarkupRateOverridden;

        /// <summary>
        /// Property to track if the Installation markup summary is being overridden.
        /// </summary>
        public bool IsInstallationMarkupRateOverridden
        {
            get { return _isInstallationMarkupRateOverridden; }
            set
            {
                _isInstallationMarkupRateOverridden = value;
                _summary.IsInstallationMarkupRateOverridden = value;
                // Seeds from the labor rate, like fabrication.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.InstallationMarkupRate = _summary.LaborMarkupRate;
                }
                RaisePropertyChanged(nameof(IsInstallationMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserInstallationMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _installationMarkupTotal = string.Empty;

        /// <summary>
        /// InstallationMarkupTotal property to set markup summary values.
        /// </summary>
        public string InstallationMarkupTotal
        {
            get { return _installationMarkupTotal; }
            set { SetProperty(ref _installationMarkupTotal, value); }
        }
        #endregion Installation

        #region Glazing
        private decimal _userGlazingMarkupRate = decimal.Zero;

        /// <summary>
        /// User Glazing markup rate property to set markup summary values.
        /// </summary>
        public decimal UserGlazingMarkupRate
        {
            get { return _userGlazingMarkupRate; }
            set
            {
                SetProperty(ref _userGlazingMarkupRate, value);
                _summary.GlazingMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isGlazingMarkupRateOverridden;

        /// <summary>
        /// Property to track if the glazing markup summary is being overridden.
        /// </summary>
        public bool IsGlazingMarkupRateOverridden
        {
            get { return _isGlazingMarkupRateOverridden; }
            set
            {
                _isGlazingMarkupRateOverridden = value;
                _summary.IsGlazingMarkupRateOverridden = value;
                // Seeds from the labor rate, like fabrication.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.GlazingMarkupRate = _summary.LaborMarkupRate;
                }
                RaisePropertyChanged(nameof(IsGlazingMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserGlazingMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }

        private string _glazingMarkupTotal = string.Empty;

        /// <summary>
        /// GlazingMarkupTotal property to set markup summary values.
        /// </summary>
        public string GlazingMarkupTotal
        {
            get { return _glazingMarkupTotal; }
            set { SetProperty(ref _glazingMarkupTotal, value); }
        }
        #endregion Glazing

        #region Misc Labor
        private decimal _userMiscLaborMarkupRate = decimal.Zero;

        /// <summary>
        /// User MiscLabor markup rate property to set markup summary values.
        /// </summary>
        public decimal UserMiscLaborMarkupRate
        {
            get { return _userMiscLaborMarkupRate; }
            set
            {
                SetProperty(ref _userMiscLaborMarkupRate, value);
                _summary.MiscLaborMarkupRate = value;
                CalculateAndUpdateMarkupSummary();
            }
        }
        private bool _isMiscLaborMarkupRateOverridden;
        /// <summary>
        /// Property to track if the MiscLabor markup summary is being overridden.
        /// </summary>
        public bool IsMiscLaborMarkupRateOverridden
        {
            get { return _isMiscLaborMarkupRateOverridden; }
            set
            {
                _isMiscLaborMarkupRateOverridden = value;
                _summary.IsMiscLaborMarkupRateOverridden = value;
                // Seeds from the labor rate, like fabrication.
                if (value && !CalculatingIsSuspended)
                {
                    _summary.MiscLaborMarkupRate = _summary.LaborMarkupRate;
                }
                RaisePropertyChanged(nameof(IsMiscLaborMarkupRateOverridden));
                RaisePropertyChanged(nameof(UserMiscLaborMarkupRate));
                CalculateAndUpdateMarkupSummary();
            }
        }
        private string _miscLaborMarkupTotal = string.Empty;

        /// <summary>
        /// MiscLaborMarkupTotal property to set markup summary values.
        /// </summary>
        public string MiscLaborMarkupTotal
        {
            get { return _miscLaborMarkupTotal; }
            set { SetProperty(ref _miscLaborMarkupTotal, value); }
        }
        #endregion Misc Labor

        #region Misc Charges

        /// <summary>
        /// Replaced as a whole by LoadItems, so the setter raises a change for bindings. Rows reach
        /// the summary only through SyncMiscellaneousCharges, but BuildMarkupInputs reads the
        /// prices straight from this collection.
        /// </summary>
        private ObservableCollection<MiscellaneousChargeViewModel> _miscellaneousCharges = new ObservableCollection<MiscellaneousChargeViewModel>();
        public ObservableCollection<MiscellaneousChargeViewModel> MiscellaneousCharges
        {
            get => _miscellaneousCharges;
            set => SetProperty(ref _miscellaneousCharges, value);
        }

        #endregion Misc Charges

        /// <summary>
        /// Boolean to look at if the markup amount should be taxed.
        /// </summary>
        private bool _doNotTaxMarkupAmount;
        /// <summary>
        /// Linked to the summary inverted and three-state, and written during recalculation rather
        /// than in this setter: true stores MarkupIsTaxed as false, and false stores null. A saved
        /// MarkupIsTaxed of false loads as true; true or null both load as false.
        /// </summary>
        public bool DoNotTaxMarkupAmount
        {
            get { return _doNotTaxMarkupAmount; }
            set
            {
                _doNotTaxMarkupAmount = value;
                RaisePropertyChanged(nameof(DoNotTaxMarkupAmount));
                CalculateAndUpdateMarkupSummary();
            }
        }

        /// <summary>
        /// Boolean to look at if the surcharge amount should be marked up.
        /// </summary>
        private bool _doNotMarkupSurchargeAmount;
        /// <summary>
        /// Same inverted mapping onto SurchargesAreMarkedUp: true stores false, false stores null.
        /// </summary>
        public bool DoNotMarkupSurchargeAmount
        {
            get { return _doNotMarkupSurchargeAmount; }
            set
            {
                _doNotMarkupSurchargeAmount = value;
                RaisePropertyChanged(nameof(DoNotMarkupSurchargeAmount));
                CalculateAndUpdateMarkupSummary();
            }
        }
        #endregion




        #region Bid Calculation Summary Properties

        /// <summary>
        /// Output only: set after each calculation and never written back into the summary.
        /// </summary>
        private decimal _pricePerSquareFoot;

        /// <summary>
        /// Total Price Per Square Foot
        /// </summary>
        public decimal PricePerSquareFoot
        {
            get { return _pricePerSquareFoot; }
            set
            {
                _pricePerSquareFoot = value;
                RaisePropertyChanged(nameof(PricePerSquareFoot));
            }
        }
        private decimal _costPerSquareFoot;

        /// <summary>
        /// Total Cost Per square Foot
        /// </summary>
        public decimal CostPerSquareFoot
        {
            get { return _costPerSquareFoot; }
            set
            {
                _costPerSquareFoot = value;
                RaisePropertyChanged(nameof(CostPerSquareFoot));
            }
        }

        /// <summary>
        /// Total amount of surcharges.
        /// </summary>
        private decimal _totalSurcharge;
        public decimal TotalSurcharge
        {
            get { return _totalSurcharge; }
            set
            {
                _totalSurcharge = value;
                RaisePropertyChanged(nameof(TotalSurcharge));
            }
        }

        /// <summary>
        /// Total amount of markups.
        /// </summary>
        private decimal _totalMarkup;
        public decimal TotalMarkup
        {
            get { return _totalMarkup; }
            set
            {
                _totalMarkup = value;
                RaisePropertyChanged(nameof(TotalMarkup));
            }
        }


        /// <summary>
        /// Total square footage of job.
        /// </summary>
        private string _area;
        /// <summary>
        /// Display text built from the summary's area. Example: 1234.6 shows as "1,235 sq. ft."
        /// under a culture that groups with commas.
        /// </summary>
        public string Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertyChanged(nameof(Area));
            }
        }

        /// <summary>
        /// Total perimeter of job.
        /// </summary>
        private string _perimeter;
        public string Perimeter
        {
            get { return _perimeter; }
            set
            {
                _perimeter = value;
                RaisePropertyChanged(nameof(Perimeter));
            }
        }

        /// <summary>
        /// Boolean value telling if to include area and perimeter on report.
        /// </summary>
        private bool _includeAreaMetrics;
        /// <summary>
        /// Copied into the summary, but it does not recalculate because the flag changes no amount.
        /// </summary>
        public bool IncludeAreaMetrics
        {
            get { return _includeAreaMetrics; }
            set
            {
                _includeAreaMetrics = value;
                _summary.IncludeAreaMetrics = value;
                RaisePropertyChanged(nameof(IncludeAreaMetrics));
            }
        }

        /// <summary>
        /// Boolean value telling if to include unit price, total surcharge, and total markup on report.
        /// </summary>
        private bool _includeMarkupAndSurchargeTotals;
        public bool IncludeMarkupAndSurchargeTotals
        {
            get { return _includeMarkupAndSurchargeTotals; }
            set
            {
                _includeMarkupAndSurchargeTotals = value;
                _summary.IncludeMarkupAndSurchargeTotals = value;
                RaisePropertyChanged(nameof(IncludeMarkupAndSurchargeTotals));
            }
        }

        #endregion

        /// <summary>
        /// True if the current user may edit/add/delete team-shared markup
        /// configurations. The team-level controls stay visible, but edits
        /// are gated on this flag.
        /// </summary>

        public bool CanManageTeamSettings => _editorPermissionContext.CanManageTeamSettings;

        /// <summary>
        /// Tooltip/banner text explaining why team-level controls are disabled
        /// </summary>
        public string TeamSettingsPermissionHint =>
            CanManageTeamSettings ? null : "You don't have permission to edit team settings.";

        /// <summary>
        /// Lets the view show the hint only when permission is missing, since the hint is null
        /// otherwise.
        /// </summary>
        public bool HasTeamSettingsPermissionHint => TeamSettingsPermissionHint != null;

        /// <summary>
        /// The configuration currently picked in the dropdown. Command CanExecute predicates
        /// key off null-ness; Apply needs it non-null to read rates
        /// </summary>
        public MarkupConfiguration SelectedMarkupConfiguration
        {
            // SetProperty returns true only for a different value, so the command states are
            // re-evaluated only on a real change. RefreshConfigurationList raises them again in
            // any case.
            get => _selectedMarkupConfiguration;
            set
            {
                if (SetProperty(ref _selectedMarkupConfiguration, value)) RaiseConfigurationCommands();
            }
        }

        private DelegateCommand _addMetalAdjustmentCommand;

        /// <summary>
        /// New rows start empty. IsPersistedAdjustment leaves them out of the summary until they
        /// get a name or a non-zero amount.
        /// </summary>
        public DelegateCommand AddMetalAdjustmentCommand =>
            _addMetalAdjustmentCommand ??= new DelegateCommand(
                () => MetalAdjustmentLines.Add(new MarkupAdjustmentLineViewModel()));

        private DelegateCommand _addGlassAdjustmentCommand;

        public DelegateCommand AddGlassAdjustmentCommand =>
            _addGlassAdjustmentCommand ??= new DelegateCommand(
                () => GlassAdjustmentLines.Add(new MarkupAdjustmentLineViewModel()));

        private DelegateCommand _addLaborAdjustmentCommand;

        public DelegateCommand AddLaborAdjustmentCommand =>
            _addLaborAdjustmentCommand ??= new DelegateCommand(
                () => LaborAdjustmentLines.Add(new MarkupAdjustmentLineViewModel()));

        private DelegateCommand<MarkupAdjustmentLineViewModel> _removeAdjustmentLineCommand;

        public DelegateCommand<MarkupAdjustmentLineViewModel> RemoveAdjustmentLineCommand =>
            _removeAdjustmentLineCommand ??= new DelegateCommand<MarkupAdjustmentLineViewModel>(RemoveAdjustmentLine);

        /// <summary>
        /// The || stops at the first collection that held the row, so the row leaves one grid only.
        /// The summary is resynced only if something was actually removed.
        /// </summary>
        private void RemoveAdjustmentLine(MarkupAdjustmentLineViewModel line)
        {
            if (line == null) return;
            if (MetalAdjustmentLines.Remove(line) || GlassAdjustmentLines.Remove(line) || LaborAdjustmentLines.Remove(line))
            {
                SyncAdjustmentLines();
            }
        }

        private DelegateCommand _applyMarkupConfigurationCommand;
        /// <summary>
        /// Enabled whenever a configuration is selected. Applying needs no team permission, since
        /// it changes only this job.
        /// </summary>
        public DelegateCommand ApplyMarkupConfigurationCommand =>
            _applyMarkupConfigurationCommand
                ??= new DelegateCommand(ApplyMarkupConfiguration, () => SelectedMarkupConfiguration != null);

        private DelegateCommand _saveMarkupConfigurationCommand;
        /// <summary>
        /// Saving over a configuration changes it for the whole team, so it needs permission as
        /// well as a selection.
        /// </summary>
        public DelegateCommand SaveMarkupConfigurationCommand =>
            _saveMarkupConfigurationCommand
                ??= new DelegateCommand(SaveMarkupConfiguration, () => CanManageTeamSettings && SelectedMarkupConfiguration != null);

        private DelegateCommand _saveMarkupConfigurationAsCommand;
        /// <summary>
        /// Save As needs only permission, not a selection.
        /// </summary>
        public DelegateCommand SaveMarkupConfigurationAsCommand =>
            _saveMarkupConfigurationAsCommand
                ??= new DelegateCommand(SaveMarkupConfigurationAs, () => CanManageTeamSettings);

        private DelegateCommand _deleteMarkupConfigurationCommand;
        public DelegateCommand DeleteMarkupConfigurationCommand =>
            _deleteMarkupConfigurationCommand
                ??= new DelegateCommand(DeleteMarkupConfiguration, CanDeleteMarkupConfiguration);

        /// <summary>
        /// At least two configurations must exist, so a delete can leave another one to serve as
        /// the default.
        /// </summary>
        private bool CanDeleteMarkupConfiguration() =>
            CanManageTeamSettings && SelectedMarkupConfiguration != null && MarkupConfigurations.Count > 1;

        /// <summary>
        /// Called after selection and list changes. Each predicate reads CanManageTeamSettings
        /// again rather than using a cached answer.
        /// </summary>
        private void RaiseConfigurationCommands()
        {
            ApplyMarkupConfigurationCommand.RaiseCanExecuteChanged();
            SaveMarkupConfigurationCommand.RaiseCanExecuteChanged();
            SaveMarkupConfigurationAsCommand.RaiseCanExecuteChanged();
            DeleteMarkupConfigurationCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// After the user confirms, overwrites the job's working summary with the selected
        /// configuration's values. It then rebuilds the adjustment grids from the summary, pushes
        /// everything into the properties and recalculates. Miscellaneous charges are untouched,
        /// and nothing reaches the job until Save runs.
        /// </summary>
        private void ApplyMarkupConfiguration()
        {
            MarkupConfiguration config = SelectedMarkupConfiguration;
            if (config == null) return;
            // Declining the prompt leaves the job untouched.
            if (!_messageDialog.Prompt(
                    $"Apply '{config.Name}' to this job?\r\n\r\n" +
                    $"Rates, notes, and one-off adjustment lines on the job will be replaced. Miscellaneous charges stay as they are.",
                    "Apply Configuration"))
            {
                return;
            }

            try
            {
                // ApplyTo writes into _summary directly, so the view model properties are stale
                // until UpdateViewModelFromSummary runs below.
                MarkupConfigurationDefaults.ApplyTo(config, _summary);
                DoNotTaxMarkupAmount = _summary.MarkupIsTaxed == false;
                DoNotMarkupSurchargeAmount = _summary.SurchargesAreMarkedUp == false;

                // The grids are rebuilt from the applied lines before the property refresh and
                // recalculation, so RefreshLineTotals fills totals for the new rows.
                ReloadAdjustmentLines();
                UpdateViewModelFromSummary(_summary);
                CalculateAndUpdateMarkupSummary();

                QuickToaster?.ShowSuccess($"Applied '{config.Name}'");
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// After confirmation, overwrites the selected team configuration with the job's current
        /// values, keeping its name and default flag. Adjustment lines are synced first, so rows
        /// that exist only in the grids are captured.
        /// </summary>
        private async void SaveMarkupConfiguration()
        {
            if (!CanManageTeamSettings) return;
            // Nothing happens until team settings have loaded and a configuration is selected.
            if (_teamSettings?.MarkupConfigurations == null || SelectedMarkupConfiguration == null) return;
            if (!_messageDialog.Prompt($"Update '{SelectedMarkupConfiguration.Name}' for the whole team?", "Save Configuration"))
            {
                return;
            }

            try
            {
                SyncAdjustmentLines();
                MarkupConfiguration updated = MarkupConfigurationDefaults.FromSummary(
                    _summary,
                    SelectedMarkupConfiguration.Name,
                    SelectedMarkupConfiguration.IsDefault);
                // The replacement is matched by name, ignoring case. The list refresh then
                // reselects the new object, because the old instance is no longer in the list.
                ReplaceConfiguration(updated);
                await PersistTeamConfigurationsAsync();

                QuickToaster?.ShowSuccess($"Saved '{updated.Name}'");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Asks for a name until it gets a non-blank one that is either new or one the user agrees
        /// to overwrite. A null from InputModal means cancel and ends the method.
        /// </summary>
        private async void SaveMarkupConfigurationAs()
        {
            if (!CanManageTeamSettings) return;
            if (_teamSettings?.MarkupConfigurations == null) return;

            // Re-prompt on a blank name or an overwrite decline
            string modalMessage = null;
            string name;
            MarkupConfiguration existing;
            while (true)
            {
                // The dialog opens with an empty Name field each time, even on a re-prompt, and
                // shows modalMessage when it is set.
                var fields = _messageDialog.InputModal(
                    "Save Markup Configuration",
                    new()
                    {
                        { "Name", "" },
                    },
                    "Save",
                    modalMessage);
                if (fields == null) return;

                // Example: "  Retail  " becomes "Retail". A name of only spaces becomes empty and
                // re-prompts with the message.
                name = fields["Name"]?.Trim() ?? "";
                if (name.Length < 1)
                {
                    modalMessage = "Name must not be empty.";
                    continue;
                }

                // The comparison ignores case, so "retail" matches an existing "Retail" and goes
                // through the overwrite prompt.
                existing = _teamSettings.MarkupConfigurations.FirstOrDefault(c =>
                    string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (existing == null) break;
                if (_messageDialog.Prompt($"A configuration named '{name}' already exists. Overwrite it?", "Name Already In Use")) break;
                // Declining the overwrite shows the dialog again with no error message.
                modalMessage = null;
            }

            try
            {
                SyncAdjustmentLines();

                // An overwrite keeps the old default flag. A new configuration becomes default
                // only when the list is empty, so the first one saved is the default.
                bool makeDefault = existing?.IsDefault
                    ?? _teamSettings.MarkupConfigurations.Count == 0;
                var config = MarkupConfigurationDefaults.FromSummary(
                    _summary, name, makeDefault);

                if (existing == null)
                {
                    _teamSettings.MarkupConfigurations.Add(config);
                }
                else
                {
                    ReplaceConfiguration(config); // overwrite in place, same Name
                }

                // ReplaceConfiguration has already refreshed the list on the overwrite path, so
                // this refresh is for additions only.
                if (existing == null)
                    RefreshConfigurationList(config);
                await PersistTeamConfigurationsAsync();

                QuickToaster?.ShowSuccess($"Saved '{name}'");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// After confirmation, removes the selected configuration for the whole team, makes sure a
        /// default remains, selects the default and persists. The count check repeats the command's
        /// guard for calls that arrive with only one configuration left.
        /// </summary>
        private async void DeleteMarkupConfiguration()
        {
            if (!CanManageTeamSettings) return;
            if (_teamSettings?.MarkupConfigurations == null || SelectedMarkupConfiguration == null) return;
            if (_teamSettings.MarkupConfigurations.Count <= 1) return; // mirror of the CanExecute guard
            if (!_messageDialog.Prompt($"Delete '{SelectedMarkupConfiguration.Name}' for the whole team?", "Delete Configuration"))
            {
                return;
            }

            try
            {
                MarkupConfiguration removing = SelectedMarkupConfiguration;
                // Removes every entry whose name matches ignoring case, not just the selected
                // instance.
                _teamSettings.MarkupConfigurations.RemoveAll(c =>
                    string.Equals(c.Name, removing.Name, StringComparison.OrdinalIgnoreCase));

                // Removing the team default would leave the section without one --
                // promote the first remaining configuration instead
                if (removing.IsDefault)
                    _teamSettings.MarkupConfigurations[0].IsDefault = true;
                // EnsureSingleDefault then settles the flags. First below needs a flagged default
                // to exist, or it throws, and the catch logs that.
                MarkupConfigurationDefaults.EnsureSingleDefault(_teamSettings.MarkupConfigurations);

                // Selecting the default gives the dropdown a valid selection, since the deleted
                // item is gone.
                RefreshConfigurationList(_teamSettings.MarkupConfigurations.First(c => c.IsDefault));
                await PersistTeamConfigurationsAsync();

                QuickToaster?.ShowSuccess($"Deleted '{removing.Name}'");
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Swaps the entry in place when a name matches ignoring case, keeping its list position;
        /// otherwise appends. Either way it refreshes the bound list and selects the new object.
        /// </summary>
        private void ReplaceConfiguration(MarkupConfiguration updated)
        {
            List<MarkupConfiguration> list = _teamSettings.MarkupConfigurations;
            int existingIndex = list.FindIndex(c =>
                string.Equals(c.Name, updated.Name, StringComparison.OrdinalIgnoreCase));
            if (existingIndex >= 0) list[existingIndex] = updated;
            else list.Add(updated);
            RefreshConfigurationList(updated);
        }

        /// <summary>
        /// Rebuilds the bound list from _teamSettings and reselects by name rather than by
        /// reference, so the selection points at the instance now in the list. With null team
        /// settings the list ends up empty, and a null argument clears the selection.
        /// </summary>
        private void RefreshConfigurationList(MarkupConfiguration select)
        {
            MarkupConfigurations.Clear();
            foreach (var c in _teamSettings?.MarkupConfigurations ?? Enumerable.Empty<MarkupConfiguration>())
                MarkupConfigurations.Add(c);

            SelectedMarkupConfiguration = select == null
                ? null
                : MarkupConfigurations.FirstOrDefault(c =>
                    string.Equals(c.Name, select.Name, StringComparison.OrdinalIgnoreCase));
            RaiseConfigurationCommands();
        }

        // Two-step persist: the team settings hold the configuration list, and the
        // dataset's markup defaults are kept in lock-step with the team default so
        // newly created jobs pick up the same baseline.
        private async Task PersistTeamConfigurationsAsync()
        {
            // Returns silently without permission or without loaded settings. Team settings are
            // saved before dataset settings, so if the second step fails the first stays saved and
            // the exception reaches the caller's catch.
            if (!CanManageTeamSettings) return;
            if (_teamSettings == null) return;

            // A delete/rename may have left zero defaults flagged
            MarkupConfigurationDefaults.EnsureSingleDefault(_teamSettings.MarkupConfigurations);

            await _userSettingsService.UpdateTeamWbpSettingsAsync(_teamSettings);

            // Dataset settings are fetched fresh and only MarkupDefaults is replaced, so their
            // other values are sent back as they were read.
            DatasetSettings datasetSettings = await _apiClient.DatasetSettings.GetAsync();
            datasetSettings.MarkupDefaults = MarkupConfigurationDefaults.ToMarkupDefaults(
                MarkupConfigurationDefaults.GetDefault(_teamSettings));
            await _apiClient.DatasetSettings.UpdateAsync(datasetSettings);
        }

        /// <summary>
        /// Reads team settings and dataset settings, seeds a configuration list from the dataset's
        /// markup defaults when needed, then fills the bound list and selects the team default. A
        /// null team result leaves _teamSettings null, which keeps the team save and delete paths
        /// disabled.
        /// </summary>
        private async Task LoadMarkupConfigurationsAsync()
        {
            try
            {
                TeamWbpSettings team = await _userSettingsService.GetTeamWbpSettingsAsync();
                if (team == null) return;

                // One-time seed for teams without a configuration list: the single
                // markup defaults block becomes the team's default configuration.
                DatasetSettings datasetSettings = await _apiClient.DatasetSettings.GetAsync();
                // Seeding is attempted only for users who may manage team settings, because the &&
                // skips EnsureSeeded otherwise. Other users see the list as stored, possibly
                // empty.
                if (CanManageTeamSettings && MarkupConfigurationDefaults.EnsureSeeded(team, datasetSettings.MarkupDefaults))
                {
                    // The seeded list is saved for the team and mirrored into the dataset
                    // defaults, the same two steps that PersistTeamConfigurationsAsync performs.
                    await _userSettingsService.UpdateTeamWbpSettingsAsync(team);

                    // Keep the dataset's markup defaults in lock-step with the new list
                    datasetSettings.MarkupDefaults = MarkupConfigurationDefaults.ToMarkupDefaults(
                        MarkupConfigurationDefaults.GetDefault(team));
                    await _apiClient.DatasetSettings.UpdateAsync(datasetSettings);
                }

                _teamSettings = team;
                // With no configurations, no default is looked up and the selection is cleared.
                MarkupConfiguration defaultConfig = team.MarkupConfigurations?.Count > 0
                    ? MarkupConfigurationDefaults.GetDefault(team)
                    : null;
                RefreshConfigurationList(defaultConfig);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        #region Reports

        private DelegateCommand _printReportCommand;
        /// <summary>
        /// Print report option.
        /// </summary>
        public DelegateCommand PrintReportCommand =>
            _printReportCommand ?? (_printReportCommand = new DelegateCommand(PrintReportCommandExecute));

        /// <summary>
        /// Stops when the readiness check returns true, offers to save unsaved edits, then shows
        /// the internal markup report with the two markup toggles applied.
        /// </summary>
        private async void PrintReportCommandExecute()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                SaveChangesPrompt("Some changes are unsaved and won't be reflected in the report. Save changes before running report?");
                await ShowMarkupReportAsync(CalvobexReport.MarkupSummaryReport);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        private DelegateCommand _printFinalSummaryCommand;
        /// <summary>
        /// Print final summary report
        /// </summary>
        public DelegateCommand PrintFinalSummaryCommand =>
            _printFinalSummaryCommand ?? (_printFinalSummaryCommand = new DelegateCommand(PrintFinalSummary));

        private async void PrintFinalSummary()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                SaveChangesPrompt("Some changes are unsaved and won't be reflected in the report. Save changes before running report?");
                // The final summary loads its own saved options instead of going through
                // ShowMarkupReportAsync, so the tax and surcharge toggles are not passed to it.
                ReportOptions finalOptions = await _reportService.GetReportPersistedOptionsOrEmpty((int)CalvobexReport.FinalSummary);
                // Always show markup values on the final summary
                ReplaceMarkupToggle(finalOptions, "ShowMarkupValues", true);
                await _reportService.ShowReport(CalvobexReport.FinalSummary, finalOptions);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        private DelegateCommand _printCustomerReportCommand;
        /// <summary>
        /// Prints the customer facing markup report.
        /// </summary>
        public DelegateCommand PrintCustomerReportCommand =>
            _printCustomerReportCommand ?? (_printCustomerReportCommand = new DelegateCommand(PrintCustomerReportCommandExecute));

        /// <summary>
        /// The customer and legacy customer reports skip the unsaved-changes prompt and go straight
        /// to the report.
        /// </summary>
        private async void PrintCustomerReportCommandExecute()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                await ShowMarkupReportAsync(CalvobexReport.CustomerMarkupSummaryReport);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        private DelegateCommand _printLegacyReportCommand;
        /// <summary>
        /// Prints the internal legacy markup report.
        /// </summary>
        public DelegateCommand PrintLegacyReportCommand =>
            _printLegacyReportCommand ?? (_printLegacyReportCommand = new DelegateCommand(PrintLegacyReportCommandExecute));

        private async void PrintLegacyReportCommandExecute()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                SaveChangesPrompt("Some changes are unsaved and won't be reflected in the report. Save changes before running report?");
                await ShowMarkupReportAsync(CalvobexReport.LegacyMarkupSummaryReport);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        private DelegateCommand _printLegacyCustomerReportCommand;
        /// <summary>
        /// Prints the legacy customer-facing markup report.
        /// </summary>
        public DelegateCommand PrintLegacyCustomerReportCommand =>
            _printLegacyCustomerReportCommand ?? (_printLegacyCustomerReportCommand = new DelegateCommand(PrintLegacyCustomerReportCommandExecute));

        private async void PrintLegacyCustomerReportCommandExecute()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                await ShowMarkupReportAsync(CalvobexReport.LegacyCustomerMarkupSummaryReport);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Loads the report's saved options and overrides the two markup toggles with the editor's
        /// current switches before showing the report.
        /// </summary>
        private async Task ShowMarkupReportAsync(CalvobexReport report)
        {
            ReportOptions options = await _reportService.GetReportPersistedOptionsOrEmpty((int)report);
            // The current "don't tax the markup amount" and "don't markup the surcharge
            // amount" choices override any saved report preference for these.
            ReplaceMarkupToggle(options, "DoNotTaxMarkupAmount", DoNotTaxMarkupAmount);
            ReplaceMarkupToggle(options, "DoNotMarkupSurchargeAmount", DoNotMarkupSurchargeAmount);
            await _reportService.ShowReport(report, options);
        }

        /// <summary>
        /// Removes any parameter with this name before adding the new one, so the options never
        /// carry two values for it. Example: a saved DoNotTaxMarkupAmount of false is replaced by
        /// true when the editor's switch is on.
        /// </summary>
        private static void ReplaceMarkupToggle(ReportOptions options, string name, bool value)
        {
            Telerik.Reporting.Parameter existing = options.CustomParameters[name];
            if (existing != null) options.CustomParameters.Remove(existing);
            options.CustomParameters.Add(new Telerik.Reporting.Parameter(name, value));
        }

        private DelegateCommand _exportCsvCommand;
        public DelegateCommand ExportCsvCommand =>
            _exportCsvCommand ?? (_exportCsvCommand = new DelegateCommand(ExportCsv));

        /// <summary>
        /// Runs the same readiness and save checks as the reports, then asks for a .csv path in the
        /// cached save directory, using the job name. A null path means the dialog was cancelled.
        /// The export service reports its outcome through QuickToaster.
        /// </summary>
        private async void ExportCsv()
        {
            try
            {
                if (_reportReadinessService.JobHasErrorsPrompt()) return;
                SaveChangesPrompt("Some changes are unsaved and won't be reflected in the report. Save changes before exporting?");

                Job job = _appService.Job;
                if (job == null) return;
                string exportFilePath = _localUserSettingsService.SaveDialogUsingCachedSaveDirectory(
                    job.Name, "Markup", "csv files (*.csv)|*.csv", ".csv");
                if (exportFilePath == null) return;

                await _exportService.ExportMarkupAsync(exportFilePath, QuickToaster);
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        #endregion

        #region CommandSetup
        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Property for exiting out of page.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelCommandExecute));
        /// <summary>
        /// Navigates back through the window manager; any failure is logged.
        /// </summary>
        private async void CancelCommandExecute()
        {
            try
            {
                WindowManager.GoBack();
            }
            catch (Exception e)
            {
                await _errorLogger.Catch(e, true);
            }
        }

        private DelegateCommand _saveCommand;
        /// <summary>
        /// Property for saving values in the markup editor.
        /// </summary>
        public DelegateCommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new DelegateCommand(SaveCommandExecute));
        /// <summary>
        /// Saves the markup summary to the job.
        /// </summary>
        private async void SaveCommandExecute()
        {
            try
            {
                if (_appService.Job == null) throw new InvalidOperationException("Job is null");
                // A copy of the working summary is attached to the job, so later edits in this
                // editor stay separate from the saved baseline.
                _appService.Job.MarkupSummary = _summary.DeepCopy();
                await _apiClient.JobPatchClient.UpdateJob(_appService.Job);
                ToastNotifications.Messages.SuccessExtensions.ShowSuccess(QuickToaster, "Saved");
            }
            catch (Exception e)
            {
                // A failed save shows no success toast, and the job's summary keeps the copy
                // attached above.
                await _errorLogger.Catch(e, true);
            }
        }

        /// <summary>
        /// Compares the working summary with the job's saved one by serializing both to JSON after
        /// rounding, and offers to save when they differ. With no job, or no saved summary, there
        /// is nothing to compare and it returns at once. The rounding is applied to _summary
        /// itself, not to a copy.
        /// </summary>
        public bool SaveChangesPrompt(string message = null)
        {
            // Get a copy of the original summary for comparison
            MarkupSummary originalSummary = _appService.Job?.MarkupSummary?.DeepCopy();
            // The job's summary is cloned before normalizing, so the rounding never touches the
            // stored baseline.
            if (originalSummary is null) return true;

            // Normalize both summaries before comparison
            NormalizeSummary(_summary);
            NormalizeSummary(originalSummary);

            // Compare the current UI summary with the original one
            string currentSummaryJson = JsonConvert.SerializeObject(_summary);
            string originalSummaryJson = JsonConvert.SerializeObject(originalSummary);

            // Any difference in the serialized text counts, including text fields, flags and
            // adjustment lines, not only amounts.
            if (currentSummaryJson != originalSummaryJson)
            {
                // Without a message the prompt asks about exiting, the wording OnNavigatedFrom
                // gets because it passes none.
                if (_messageDialog.Prompt(message ?? "Save Changes Before Exiting?", "Confirm Action"))
                {
                    SaveCommandExecute();
                }
            }

            return true;
        }

        /// <summary>
        /// Rounds amounts to two places, and rates and per-square-foot prices to four, through a
        /// format-and-parse round trip that also fixes the decimal scale. Example: 1.5 and 1.50 are
        /// equal decimals but serialize as different text; both become 1.50. An amount of 12.3456
        /// becomes 12.35.
        /// </summary>
        public void NormalizeSummary(MarkupSummary summary)
        {
            // Normalize decimal values before comparison
            decimal NormalizeDecimal(decimal value, int decimals) =>
                decimal.Parse(value.ToString($"F{decimals}", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

            // Amounts are normalized to two decimals and rates to four
            summary.StockMaterialTotal = NormalizeDecimal(summary.StockMaterialTotal, 2);
            // Invariant culture on both sides keeps the period as the decimal separator, so the
            // round trip gives the same result under any UI culture.
            summary.UserStockMaterialTotal = NormalizeDecimal(summary.UserStockMaterialTotal, 2);
            summary.DoorMaterialTotal = NormalizeDecimal(summary.DoorMaterialTotal, 2);
            summary.UserDoorMaterialTotal = NormalizeDecimal(summary.UserDoorMaterialTotal, 2);
            summary.MiscMaterialTotal = NormalizeDecimal(summary.MiscMaterialTotal, 2);
            summary.UserMiscMaterialTotal = NormalizeDecimal(summary.UserMiscMaterialTotal, 2);
            summary.GlassMaterial = NormalizeDecimal(summary.GlassMaterial, 2);
            summary.UserGlassMaterial = NormalizeDecimal(summary.UserGlassMaterial, 2);

            summary.MaterialSubtotal = NormalizeDecimal(summary.MaterialSubtotal, 2);
            summary.TotalMaterial = NormalizeDecimal(summary.TotalMaterial, 2);
            summary.TotalMetal = NormalizeDecimal(summary.TotalMetal, 2);
            summary.MetalSurcharge = NormalizeDecimal(summary.MetalSurcharge, 2);
            summary.GlassSurcharge = NormalizeDecimal(summary.GlassSurcharge, 2);
            summary.JobGrandTotal = NormalizeDecimal(summary.JobGrandTotal, 2);
            summary.MetalAndMiscMarkup = NormalizeDecimal(summary.MetalAndMiscMarkup, 2);
            summary.MetalMiscMarkupTaxTotal = NormalizeDecimal(summary.MetalMiscMarkupTaxTotal, 2);
            summary.GlassMarkup = NormalizeDecimal(summary.GlassMarkup, 2);
            summary.GlassMarkupTaxTotal = NormalizeDecimal(summary.GlassMarkupTaxTotal, 2);
            summary.OutsideCosts = NormalizeDecimal(summary.OutsideCosts, 2);
            summary.OutsideMarkup = NormalizeDecimal(summary.OutsideMarkup, 2);
            summary.TotalLabor = NormalizeDecimal(summary.TotalLabor, 2);
            summary.JobLabor = NormalizeDecimal(summary.JobLabor, 2);
            summary.LaborMarkup = NormalizeDecimal(summary.LaborMarkup, 2);
            summary.MarkupSubtotal = NormalizeDecimal(summary.MarkupSubtotal, 2);
            summary.MaterialTax = NormalizeDecimal(summary.MaterialTax, 2);
            summary.UserMaterialTax = NormalizeDecimal(summary.UserMaterialTax, 2);
            summary.LaborTax = NormalizeDecimal(summary.LaborTax, 2);
            summary.OutsideTax = NormalizeDecimal(summary.OutsideTax, 2);
            summary.TotalOutsideCosts = NormalizeDecimal(summary.TotalOutsideCosts, 2);
            summary.Fabrication = NormalizeDecimal(summary.Fabrication, 2);
            summary.UserFabrication = NormalizeDecimal(summary.UserFabrication, 2);
            summary.Installation = NormalizeDecimal(summary.Installation, 2);
            summary.UserInstallation = NormalizeDecimal(summary.UserInstallation, 2);
            summary.Glazing = NormalizeDecimal(summary.Glazing, 2);
            summary.UserGlazing = NormalizeDecimal(summary.UserGlazing, 2);
            summary.MiscLabor = NormalizeDecimal(summary.MiscLabor, 2);
            summary.UserMiscLabor = NormalizeDecimal(summary.UserMiscLabor, 2);
            summary.LaborSubtotal = NormalizeDecimal(summary.LaborSubtotal, 2);

            // Normalize tax and markup rates
            summary.MaterialTaxRate = NormalizeDecimal(summary.MaterialTaxRate, 4);
            summary.OutsideCostsTaxRate = NormalizeDecimal(summary.OutsideCostsTaxRate, 4);
            summary.LaborTaxRate = NormalizeDecimal(summary.LaborTaxRate, 4);
            summary.SurchargeTaxRate = NormalizeDecimal(summary.SurchargeTaxRate, 4);
            summary.MetalSurchargeRate = NormalizeDecimal(summary.MetalSurchargeRate, 4);
            summary.GlassSurchargeRate = NormalizeDecimal(summary.GlassSurchargeRate, 4);
            summary.MetalAndMiscMarkupRate = NormalizeDecimal(summary.MetalAndMiscMarkupRate, 4);
            summary.GlassMarkupRate = NormalizeDecimal(summary.GlassMarkupRate, 4);
            summary.OutsideCostsMarkupRate = NormalizeDecimal(summary.OutsideCostsMarkupRate, 4);
            summary.LaborMarkupRate = NormalizeDecimal(summary.LaborMarkupRate, 4);
            summary.StockMarkupRate = NormalizeDecimal(summary.StockMarkupRate, 4);
            summary.EntrancesMarkupRate = NormalizeDecimal(summary.EntrancesMarkupRate, 4);
            summary.MiscMarkupRate = NormalizeDecimal(summary.MiscMarkupRate, 4);
            summary.FabricationMarkupRate = NormalizeDecimal(summary.FabricationMarkupRate, 4);
            summary.InstallationMarkupRate = NormalizeDecimal(summary.InstallationMarkupRate, 4);
            summary.GlazingMarkupRate = NormalizeDecimal(summary.GlazingMarkupRate, 4);
            summary.MiscLaborMarkupRate = NormalizeDecimal(summary.MiscLaborMarkupRate, 4);

            // Normalize other pricing-related fields
            summary.PricePerSquareFoot = NormalizeDecimal(summary.PricePerSquareFoot, 4);
            summary.CostPerSquareFoot = NormalizeDecimal(summary.CostPerSquareFoot, 4);
            // Area and perimeter get two places, like amounts.
            summary.Area = NormalizeDecimal(summary.Area, 2);
            summary.Perimeter = NormalizeDecimal(summary.Perimeter, 2);
        }


        #endregion



        #region IConfirmNavigationAsync; INavigationAware
        /// <summary>
        /// Returning true lets the navigation service reuse this instance for every request to this
        /// view, so its state carries across visits until LoadItems reloads it.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        /// <summary>
        /// Leaving the view runs the unsaved-changes check with its default wording.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            SaveChangesPrompt();
        }
        /// <summary>
        /// Loads the job's summary synchronously, then starts contact and configuration loading
        /// without awaiting. Both catch and log their own errors, and their results arrive after
        /// LoadItems has filled the editor.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                IsBusy = true;
                Title = "Markup";
                LoadItems();
                _ = LoadContactsAsync();
                _ = LoadMarkupConfigurationsAsync();
            }
            catch (Exception e)
            {
                _ = _errorLogger.Catch(e, true);
            }
        }
        /// <summary>
        /// Rebuilds the editor from the job's saved summary, in an order that matters. Contact
        /// options come first so saved sources can be resolved. Charge rows come before the first
        /// calculation, because the outside-costs base is summed from them. Base costs from the job
        /// data come in before the totals are computed.
        /// </summary>
        public void LoadItems()
        {
            try
            {
                if (_appService.Job is not { } job)
                {
                    throw new InvalidOperationException("Job is null");
                }

                // A job with no markup yet gets an empty summary, stored on the job itself.
                job.MarkupSummary ??= new MarkupSummary();

                // Working on a deep copy keeps edits off the job's summary until Save, which is
                // what lets SaveChangesPrompt detect changes.
                _summary = job.MarkupSummary.DeepCopy();

                RebuildContactOptions();

                MiscellaneousCharges = new ObservableCollection<MiscellaneousChargeViewModel>(
                    _summary.MiscellaneousCharges.Select(x => new MiscellaneousChargeViewModel(x)));

                // The grids are filled before the calculation, so RefreshLineTotals sets totals
                // for the loaded rows.
                ReloadAdjustmentLines();

                // Suspend recalculation while syncing the saved tax/surcharge switches down,
                // so the round trip doesn't trigger a refresh off the half-loaded state.
                try
                {
                    CalculatingIsSuspended = true;
                    DoNotTaxMarkupAmount = _summary.MarkupIsTaxed == false;
                    DoNotMarkupSurchargeAmount = _summary.SurchargesAreMarkedUp == false;
                }
                finally
                {
                    CalculatingIsSuspended = false;
                }

                // Writes fresh base costs and measurements into _summary, so the totals start from
                // the job's current data rather than the saved figures.
                CalculateAndApplyBaseMaterialCostsFromJob(_summary);

                // The summary is recalculated and then copied back to the job, so the saved
                // baseline already holds the refreshed costs and they alone do not register as an
                // unsaved change.
                CalculateAndUpdateMarkupSummary();
                // Calculate the values we just modified and don't want the user updating
                job.MarkupSummary = _summary.DeepCopy();

                // Set last, outside the calculation; these setters do not recalculate.
                IncludeAreaMetrics = _summary.IncludeAreaMetrics == true;
                IncludeMarkupAndSurchargeTotals = _summary.IncludeMarkupAndSurchargeTotals == true;
            }
            catch (Exception e)
            {
                _errorLogger.Catch(e, true);
            }
        }
        public class MarkupNavigationRequest
        {
            public MarkupNavigationRequest(string jobId)
            {
                JobId = jobId;
            }
            public string JobId { get; set; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Calculates and applies material costs derived from the current job state.
        /// Seeds the base material amounts from the takeoff data and refreshes the
        /// job measurements, before the markup totals are recalculated from them.
        /// </summary>
        /// <param name="markup">The summary these base costs should be written to.</param>
        private void CalculateAndApplyBaseMaterialCostsFromJob(MarkupSummary markup)
        {
            // Both the job and its data cache are required. Either one missing throws, which
            // LoadItems catches and logs before any calculation runs.
            if (_appService.Job == null) throw new InvalidOperationException("Job is null");
            if (_appService.JobDataCache == null) throw new InvalidOperationException("JobDataCache is null");

            MarkupInputs inputs = _markupInputBuilder.BuildInputs(_appService.Job, _appService.JobDataCache, markup);
            // Inputs are built from the current summary before base costs are written into it, and
            // measurements are refreshed from the cache afterwards.
            _markupInputBuilder.WriteBaseCosts(markup, inputs);
            _markupInputBuilder.RefreshMeasurements(markup, _appService.JobDataCache);
        }

        #endregion

        #region UI-side custom markup math
        //
        //   - SyncAdjustmentLines collects the dynamic one-off adjustment lines into
        //     _summary and recalculates, so their current amounts are folded into the bid
        //   - ReloadAdjustmentLines rebuilds the three dynamic collections from the
        //     persisted list on load
        //   - RefreshLineTotals updates the per-line extended totals shown in the grids

        /// <summary>
        /// Collects the dynamic adjustment lines from their UI collections back into
        /// _summary so the next recompute folds them into the bid.
        /// </summary>
        public void SyncAdjustmentLines()
        {
            // Replaces the summary's list with a new one built from the three grids, in metal,
            // glass, labor order, then recalculates.
            _summary.AdjustmentLines = CollectAdjustmentLines().ToList();
            CalculateAndUpdateMarkupSummary();
        }

        /// <summary>
        /// Clears all three grids even when the summary has no list, so rows from a previous load
        /// or applied configuration do not linger. Null entries are skipped. An unknown category
        /// throws, which the callers catch and log, leaving the grids partly filled.
        /// </summary>
        private void ReloadAdjustmentLines()
        {
            MetalAdjustmentLines.Clear();
            GlassAdjustmentLines.Clear();
            LaborAdjustmentLines.Clear();

            if (_summary.AdjustmentLines == null) return;
            foreach (MarkupAdjustmentLine line in _summary.AdjustmentLines)
            {
                if (line == null) continue;
                var row = new MarkupAdjustmentLineViewModel(line);
                switch (line.Category)
                {
                    case MarkupAdjustmentCategory.Metal: MetalAdjustmentLines.Add(row); break;
                    case MarkupAdjustmentCategory.Glass: GlassAdjustmentLines.Add(row); break;
                    case MarkupAdjustmentCategory.Labor: LaborAdjustmentLines.Add(row); break;
                    default: throw new InvalidOperationException($"Unhandled adjustment category '{line.Category}'.");
                }
            }
        }

        /// <summary>
        /// Each row's category comes from the grid it sits in, not from the row itself.
        /// </summary>
        private IEnumerable<MarkupAdjustmentLine> CollectAdjustmentLines()
        {
            foreach (MarkupAdjustmentLineViewModel line in MetalAdjustmentLines)
                if (IsPersistedAdjustment(line)) yield return line.ToModel(MarkupAdjustmentCategory.Metal);
            foreach (MarkupAdjustmentLineViewModel line in GlassAdjustmentLines)
                if (IsPersistedAdjustment(line)) yield return line.ToModel(MarkupAdjustmentCategory.Glass);
            foreach (MarkupAdjustmentLineViewModel line in LaborAdjustmentLines)
                if (IsPersistedAdjustment(line)) yield return line.ToModel(MarkupAdjustmentCategory.Labor);
        }

        /// <summary>
        /// Example: a new blank row is skipped. A row named "Crating" with amount 0, or an unnamed
        /// row with amount 250, is kept.
        /// </summary>
        private static bool IsPersistedAdjustment(MarkupAdjustmentLineViewModel line) =>
            line != null && (!string.IsNullOrWhiteSpace(line.Name) || line.Amount != decimal.Zero);

        /// <summary>
        /// Push UI switch values into _summary, run the markup calculator, write the
        /// totals back and update the view model.
        /// </summary>
        public void CalculateAndUpdateMarkupSummary()
        {
            // Re-entry guard: setters called during the calculation, or during loads that set the
            // flag, return here at once. The flag is held for the whole run and cleared in
            // finally, so an exception from the calculator does not leave recalculation switched
            // off.
            if (CalculatingIsSuspended)
            {
                return;
            }

            // Otherwise, stop UI activity
            CalculatingIsSuspended = true;

            try
            {
                // Only checked states are pushed here; a cleared box was already written as false
                // by its own setter. Example: after the user unchecks Glass, the summary's false
                // stays, because this block does not touch it.
                if (IsStockLengthsOverrideCheckBoxChecked) _summary.IsStockLengthsOverrideCheckBoxChecked = true;
                if (IsEntrancesOverrideCheckBoxChecked) _summary.IsEntrancesOverrideCheckBoxChecked = true;
                if (IsMiscOverrideCheckBoxChecked) _summary.IsMiscOverrideCheckBoxChecked = true;
                if (IsGlassOverrideCheckBoxChecked) _summary.IsGlassOverrideCheckBoxChecked = true;
                if (IsFabricationOverrideCheckBoxChecked) _summary.IsFabricationOverrideCheckBoxChecked = true;
                if (IsGlazingOverrideCheckBoxChecked) _summary.IsGlazingOverrideCheckBoxChecked = true;
                if (IsMiscLaborOverrideCheckBoxChecked) _summary.IsMiscLaborOverrideCheckBoxChecked = true;
                if (IsInstallationOverrideCheckBoxChecked) _summary.IsInstallationOverrideCheckBoxChecked = true;
                if (IsStockMarkupRateOverridden) _summary.IsStockMarkupRateOverridden = true;
                if (IsEntrancesMarkupRateOverridden) _summary.IsEntrancesMarkupRateOverridden = true;
                if (IsMiscMarkupRateOverridden) _summary.IsMiscMarkupRateOverridden = true;
                if (IsFabricationMarkupRateOverridden) _summary.IsFabricationMarkupRateOverridden = true;
                if (IsInstallationMarkupRateOverridden) _summary.IsInstallationMarkupRateOverridden = true;
                if (IsGlazingMarkupRateOverridden) _summary.IsGlazingMarkupRateOverridden = true;
                if (IsMiscLaborMarkupRateOverridden) _summary.IsMiscLaborMarkupRateOverridden = true;
                // The two switches map to false when set and to null otherwise, never to true, so
                // a stored true comes back as null after any recalculation.
                _summary.SurchargesAreMarkedUp = DoNotMarkupSurchargeAmount ? false : null;
                _summary.MarkupIsTaxed = DoNotTaxMarkupAmount ? false : null;

                // BuildMarkupInputs takes the base amounts from the summary, but the outside-costs
                // base is the sum of the charge rows' prices in the grid, skipping null rows and
                // including rows not yet synced. Example: charges of 400 and 100 give an
                // outside-costs base of 500.
                MarkupCalculationResult r = _markupCalculator.Calculate(_summary, BuildMarkupInputs(_summary));
                // Results are written into the summary first, because cost per square foot and the
                // property refresh both read from it.
                ApplyCalculationResult(_summary, r);
                ApplyPerItemMarkupDisplay(r);
                CalculateCostPerSquareFoot(_summary);
                // UpdateViewModelFromSummary sets and clears CalculatingIsSuspended itself, so its
                // finally leaves the flag false before RefreshLineTotals runs; the outer finally
                // clears it again.
                UpdateViewModelFromSummary(_summary);
                RefreshLineTotals();
            }
            finally
            {
                // Resume UI activity
                CalculatingIsSuspended = false;
            }
        }

        /// <summary>
        /// Gathers the view-model material inputs into a MarkupInputs contract
        /// </summary>
        private MarkupInputs BuildMarkupInputs(MarkupSummary s) => new MarkupInputs
        {
            StockMaterialBase = s.StockMaterialTotal,
            DoorMaterialBase = s.DoorMaterialTotal,
            MiscMaterialBase = s.MiscMaterialTotal,
            GlassMaterialBase = s.GlassMaterial,
            FabricationBase = s.Fabrication,
            InstallationBase = s.Installation,
            GlazingBase = s.Glazing,
            MiscLaborBase = s.MiscLabor,
            OutsideCostsBase = MiscellaneousCharges
                .Where(c => c != null)
                .Sum(c => c.Price)
        };

        /// <summary>
        /// Writes the calculated summary totals/subtotals back into the model.
        /// </summary>
        private static void ApplyCalculationResult(MarkupSummary s, MarkupCalculationResult r)
        {
            // A straight field copy with nothing rounded, so the summary keeps the calculator's
            // full precision until NormalizeSummary rounds it.
            s.TotalMetal                                = r.TotalMetal;
            s.MetalSurcharge                            = r.MetalSurcharge;
            s.MetalAndMiscMarkup                        = r.MetalAndMiscMarkup;
            s.MetalMiscMarkupTaxTotal                   = r.MetalMiscMarkupTaxTotal;
            s.GlassSurcharge                            = r.GlassSurcharge;
            s.GlassMarkup                               = r.GlassMarkup;
            s.GlassMarkupTaxTotal                       = r.GlassMarkupTaxTotal;
            s.MaterialTax                               = r.MaterialTax;
            s.MaterialSubtotal                          = r.MaterialSubtotal;
            s.TotalMaterial                             = r.TotalMaterial;
            s.JobLabor                                  = r.JobLabor;
            s.LaborSubtotal                             = r.LaborSubtotal;
            s.LaborMarkup                               = r.LaborMarkup;
            s.LaborTax                                  = r.LaborTax;
            s.TotalLabor                                = r.TotalLabor;
            s.OutsideCosts                              = r.OutsideCosts;
            s.OutsideMarkup                             = r.OutsideMarkup;
            s.OutsideTax                                = r.OutsideTax;
            s.TotalOutsideCosts                         = r.TotalOutsideCosts;
            s.MarkupSubtotal                            = r.MarkupSubtotal;
            s.JobGrandTotal                             = r.JobGrandTotal;
        }

        /// <summary>
        /// Populates the read-only per-item markup total displays from the result.
        /// </summary>
        private void ApplyPerItemMarkupDisplay(MarkupCalculationResult r)
        {
            // Currency format of the current culture with two decimals. These strings are for
            // display only and are never parsed back.
            StockMarkupTotal = r.StockMarkup.ToString("C2");
            EntrancesMarkupTotal = r.EntrancesMarkup.ToString("C2");
            MiscMarkupTotal = r.MiscMarkup.ToString("C2");
            FabricationMarkupTotal = r.FabricationMarkup.ToString("C2");
            InstallationMarkupTotal = r.InstallationMarkup.ToString("C2");
            GlazingMarkupTotal = r.GlazingMarkup.ToString("C2");
            MiscLaborMarkupTotal = r.MiscLaborMarkup.ToString("C2");
        }

        /// <summary>
        /// Writes _summary back into the bindable properties. Wrapped in
        /// CalculatingIsSuspended so each RaisePropertyChanged doesn't
        /// re-enter the calculate path.
        /// </summary>
        private void UpdateViewModelFromSummary(MarkupSummary summary )
        {
            // Assigns every bindable property from the summary with recalculation switched off.
            // Many setters also write back into the same summary field, so the round trip leaves
            // values unchanged, but each still raises its change notification. The rate-override
            // setters see the suspended flag and keep the saved per-item rates instead of
            // reseeding them.
            CalculatingIsSuspended = true;

            try
            {
                HeadingTitle = summary.Title;
                BidDate = summary.BidDate;
                WorkStartDate = summary.StartDate;
                WorkEndDate = summary.EndDate;
                PaymentDueBy = summary.PaymentDueBy;
                ValidUntil = summary.ValidUntil;
                // A missing quote string falls back to the number's text, so 1024 shows as "1024",
                // and the setter then stores that text in the summary.
                QuoteString = summary.QuoteString ?? summary.QuoteNumber.ToString();
                CompanyName = summary.CompanyName;
                EstimatorName = summary.EstimatorName;
                Address = summary.Address;
                Phone = summary.Phone;
                EstimatorEmail = summary.EstimatorEmail;
                ContractorCompanyName = summary.ContractorCompanyName;
                ContractorName = summary.ContractorName;
                ContractorAddress = summary.ContractorAddress;
                ContractorPhone = summary.ContractorPhone;
                ContractorEmail = summary.ContractorEmail;

                // Map persisted source values onto the two source-tracked editors.
                EstimatorSource = ResolveRestoredSource(summary.EstimatorSource);
                // Both sources are restored after the text fields. When a restored source differs
                // from the current one, its setter replaces the saved text with the linked
                // contact's current details, or blanks an empty job slot.
                ContractorSource = ResolveRestoredSource(summary.ContractorSource);

                Notes = summary.Notes;
                SectionsBid = summary.SectionsBid;
                Exclusions = summary.Exclusions;
                // N0 rounds to whole units with the culture's grouping; the measurements
                // themselves stay unrounded in the summary.
                Area = summary.Area.ToString("N0") + " sq. ft.";
                Perimeter = summary.Perimeter.ToString("N0") + " ft.";
                CostPerSquareFoot = summary.CostPerSquareFoot;
                PricePerSquareFoot = summary.PricePerSquareFoot;
                IsMiscOverrideCheckBoxChecked = summary.IsMiscOverrideCheckBoxChecked == true;
                IsEntrancesOverrideCheckBoxChecked = summary.IsEntrancesOverrideCheckBoxChecked == true;
                IsStockLengthsOverrideCheckBoxChecked = summary.IsStockLengthsOverrideCheckBoxChecked == true;
                IsFabricationOverrideCheckBoxChecked = summary.IsFabricationOverrideCheckBoxChecked == true;
                IsGlazingOverrideCheckBoxChecked = summary.IsGlazingOverrideCheckBoxChecked == true;
                IsInstallationOverrideCheckBoxChecked = summary.IsInstallationOverrideCheckBoxChecked == true;
                IsMiscLaborOverrideCheckBoxChecked = summary.IsMiscLaborOverrideCheckBoxChecked == true;
                IsGlassOverrideCheckBoxChecked = summary.IsGlassOverrideCheckBoxChecked == true;
                UserStockMaterial = summary.UserStockMaterialTotal;
                UserDoorMaterial = summary.UserDoorMaterialTotal;
                UserMiscMaterial = summary.UserMiscMaterialTotal;
                UserGlassMaterial = summary.UserGlassMaterial;
                // String mirrors of the computed bases; the User amounts above are the numeric,
                // editable values.
                StockMaterial = summary.StockMaterialTotal.ToString("C2");
                DoorMaterial = summary.DoorMaterialTotal.ToString("C2");
                MiscMaterial = summary.MiscMaterialTotal.ToString("C2");
                GlassMaterial = summary.GlassMaterial;
                TotalMetalCost = summary.TotalMetal.ToString("C2");
                MetalSurchargeRate = summary.MetalSurchargeRate;
                MetalSurcharge = summary.MetalSurcharge.ToString("C2");
                MetalMiscMarkupRate = summary.MetalAndMiscMarkupRate;
                MetalMiscMarkup = summary.MetalAndMiscMarkup.ToString("C2");
                MetalMiscMarkupTaxTotal = summary.MetalMiscMarkupTaxTotal.ToString("C2");
                // Restored while suspended, so the override setters do not copy the base rate over
                // the saved per-item rates. The rates themselves are assigned just after.
                IsStockMarkupRateOverridden = summary.IsStockMarkupRateOverridden == true;
                IsEntrancesMarkupRateOverridden = summary.IsEntrancesMarkupRateOverridden == true;
                IsMiscMarkupRateOverridden = summary.IsMiscMarkupRateOverridden == true;
                UserStockMarkupRate = summary.StockMarkupRate;
                UserEntrancesMarkupRate = summary.EntrancesMarkupRate;
                UserMiscMarkupRate = summary.MiscMarkupRate;
                GlassMarkupTaxTotal = summary.GlassMarkupTaxTotal.ToString("C2");
                TotalGlassCost = summary.GlassMaterial.ToString("C2");
                GlassSurchargeRate = summary.GlassSurchargeRate;
                GlassSurcharge = summary.GlassSurcharge.ToString("C2");
                GlassMarkupRate = summary.GlassMarkupRate;
                GlassMarkup = summary.GlassMarkup.ToString("C2");
                MaterialTaxRate = summary.MaterialTaxRate;
                MaterialTax = summary.MaterialTax.ToString("C2");
                MaterialSubtotal = summary.MaterialSubtotal;
                TotalMaterial = summary.TotalMaterial;
                Fabrication = summary.Fabrication;
                Installation = summary.Installation;
                Glazing = summary.Glazing;
                MiscLabor = summary.MiscLabor;
                LaborTaxRate = summary.LaborTaxRate;
                LaborTax = summary.LaborTax.ToString("C2");
                LaborSubtotal = summary.LaborSubtotal.ToString("C2");
                LaborMarkupRate = summary.LaborMarkupRate;
                LaborMarkup = summary.LaborMarkup.ToString("C2");
                TotalLabor = summary.TotalLabor.ToString("C2");
                UserFabrication = summary.UserFabrication;
                UserInstallation = summary.UserInstallation;
                UserGlazing = summary.UserGlazing;
                UserMiscLabor = summary.UserMiscLabor;
                IsFabricationMarkupRateOverridden = summary.IsFabricationMarkupRateOverridden == true;
                IsInstallationMarkupRateOverridden = summary.IsInstallationMarkupRateOverridden == true;
                IsGlazingMarkupRateOverridden = summary.IsGlazingMarkupRateOverridden == true;
                IsMiscLaborMarkupRateOverridden = summary.IsMiscLaborMarkupRateOverridden == true;
                UserFabricationMarkupRate = summary.FabricationMarkupRate;
                UserInstallationMarkupRate = summary.InstallationMarkupRate;
                UserGlazingMarkupRate = summary.GlazingMarkupRate;
                UserMiscLaborMarkupRate = summary.MiscLaborMarkupRate;
                OutsideCostsMarkupRate = summary.OutsideCostsMarkupRate;
                OutsideCostsTaxRate = summary.OutsideCostsTaxRate;
                OutsideCostsTax = summary.OutsideTax.ToString("C2");
                OutsideCostsMarkup = summary.OutsideMarkup.ToString("C2");
                TotalOutsideCosts = summary.TotalOutsideCosts.ToString("C2");
                MarkupSubtotal = summary.MarkupSubtotal.ToString("C2");
                JobGrandTotal = summary.JobGrandTotal;
                // Example: markups of 2,000 labor, 1,500 glass, 3,000 metal and misc and 500
                // outside give a TotalMarkup of 7,000. Surcharges of 800 metal and 200 glass give
                // a TotalSurcharge of 1,000.
                TotalMarkup = summary.LaborMarkup + summary.GlassMarkup + summary.MetalAndMiscMarkup + summary.OutsideMarkup;
                TotalSurcharge = summary.MetalSurcharge + summary.GlassSurcharge;

            }
            finally
            {
                CalculatingIsSuspended = false;
            }
        }

        /// <summary>
        /// The new row is empty and adds nothing until it gets a price. It enters the summary at
        /// the next SyncMiscellaneousCharges.
        /// </summary>
        private DelegateCommand _addMiscellaneousChargeCommand;
        /// <summary>
        /// Add new miscellaneous charge.
        /// </summary>
        public DelegateCommand AddMiscellaneousChargeCommand =>
            _addMiscellaneousChargeCommand ??= new DelegateCommand(() => MiscellaneousCharges.Add(new MiscellaneousChargeViewModel()));
        private DelegateCommand<MiscellaneousChargeViewModel> _removeMiscellaneousChargeCommand;

        /// <summary>
        /// Delete a miscellaneous charge.
        /// </summary>
        public DelegateCommand<MiscellaneousChargeViewModel> RemoveMiscellaneousChargeCommand =>
            _removeMiscellaneousChargeCommand ?? (_removeMiscellaneousChargeCommand = new DelegateCommand<MiscellaneousChargeViewModel>(RemoveMiscellaneousCharge));

        /// <summary>
        /// Push the per-row miscellaneous-charge view models back into
        /// _summary.MiscellaneousCharges and recalculate.
        /// </summary>
        public void SyncMiscellaneousCharges()
        {
            // Drops null rows and rows with neither a name nor a price, replaces the summary's
            // list, then recalculates. Example: rows ("Permit", 0), ("", 0) and ("", 75) keep the
            // first and the third.
            _summary.MiscellaneousCharges = MiscellaneousCharges
                .Where(charge => charge != null && (!string.IsNullOrWhiteSpace(charge.Name) || charge.Price != decimal.Zero))
                .Select(charge => charge.ToModel())
                .ToList();
            CalculateAndUpdateMarkupSummary();
        }
        /// <summary>
        /// Remove a miscellaneous charge row from the collection and recalculate.
        /// </summary>
        private void RemoveMiscellaneousCharge(MiscellaneousChargeViewModel charge)
        {
            // Removing the row and then syncing keeps the summary's charge list and the
            // outside-costs total in step with the grid.
            if (charge == null)
                return;

            MiscellaneousCharges.Remove(charge);
            SyncMiscellaneousCharges();
        }

        /// <summary>
        /// Sets the inline extended line totals of the metal / glass / labor
        /// adjustment lines and the miscellaneous charges from the markup calculator.
        /// </summary>
        private void RefreshLineTotals()
        {
            // Each displayed line total comes from the calculator using the current summary's
            // rates. The rows are refreshed after every calculation, including rows not yet synced
            // into the summary.
            foreach (MarkupAdjustmentLineViewModel line in MetalAdjustmentLines)
                line.LineTotal = _markupCalculator
                    .AdjustmentLineTotal(_summary, MarkupAdjustmentCategory.Metal, line.Amount).ToString("C2");
            foreach (MarkupAdjustmentLineViewModel line in GlassAdjustmentLines)
                line.LineTotal = _markupCalculator
                    .AdjustmentLineTotal(_summary, MarkupAdjustmentCategory.Glass, line.Amount).ToString("C2");
            foreach (MarkupAdjustmentLineViewModel line in LaborAdjustmentLines)
                line.LineTotal = _markupCalculator
                    .AdjustmentLineTotal(_summary, MarkupAdjustmentCategory.Labor, line.Amount).ToString("C2");

            foreach (MiscellaneousChargeViewModel charge in MiscellaneousCharges)
                charge.LineTotal = _markupCalculator
                    .MiscellaneousChargeTotal(_summary, charge.Price).ToString("C2");
        }

        private void CalculateCostPerSquareFoot(MarkupSummary summary)
        {
            // Throws when the data cache is missing. The perimeter is recomputed from the cache on
            // every calculation.
            if (_appService.JobDataCache == null)
                throw new InvalidOperationException("JobDataCache must be set before calling CalculateCostPerSquareFoot()");

            JobDataCache jdc = _appService.JobDataCache;

            CalculateFramePerimeter(summary, jdc);


            // With zero area, both per-square-foot values keep their previous numbers. Example: a
            // grand total of 50,000 over 1,000 sq. ft. gives a price of 50, and metal 12,000 plus
            // glass 8,000 gives a cost of 20.
            if (summary.Area > decimal.Zero)
            {
                summary.PricePerSquareFoot = summary.JobGrandTotal / summary.Area;
                summary.CostPerSquareFoot = (summary.TotalMetal + summary.GlassMaterial) / summary.Area;
            }
        }

        /// <summary>
        /// Calculates the perimeter of the job elevations, in feet.
        /// </summary>

        private static void CalculateFramePerimeter(MarkupSummary summary, JobDataCache jdc)
        {
            // Adds each elevation's region perimeter times its quantity, counting only elevations
            // whose metadata, lites and panels are all present; a missing region counts as zero.
            // The sum is divided by 12 before it is stored. Example: perimeters 240 and 120 with
            // quantities 2 and 1 give 600, stored as 50.
            decimal totalPerimeter = 0;

            // Calculate Perimeter
            foreach (ElevationDataCache c in jdc.Elevations.Values)
            {
                if (c.Metadata != null && c.Metadata.Lites != null && c.Metadata.Panels != null)
                {
                    totalPerimeter += (decimal)(c.Metadata.ElevationRegion?.GetPerimeter() ?? 0.0) * c.Model.Quantity;
                }
            }

            summary.Perimeter = totalPerimeter / 12;
        }

        /// <summary>
        /// Adds the material, labor and outside-cost totals into JobGrandTotal, for example 30,000
        /// + 15,000 + 5,000 = 50,000. It does not recalculate the three parts.
        /// </summary>
        public void CalculateJobGrandTotal(MarkupSummary summary)
        {
            summary.JobGrandTotal = summary.TotalMaterial + summary.TotalLabor + summary.TotalOutsideCosts;
        }
        #endregion
    }
}
