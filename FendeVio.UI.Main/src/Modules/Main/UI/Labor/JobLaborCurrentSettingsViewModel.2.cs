/*
 * Presents an editable copy of the open job's labor configuration and saves it back to the job.
 * The constructor loads once and then subscribes on the UI thread to job opened, synced, closed
 * and configuration-changed events. Each reload rebuilds the settings view model from a deep copy
 * of the job's configuration. It then fetches rulesets in the background, keeps those matching the
 * vendor's metric setting and sorts them by name. Saving asks for confirmation, validates, patches
 * the job on the server (reverting the in-memory configuration if that fails), publishes a
 * job-updated event, marks elevations dirty, reprocesses them and reloads.
 */
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.UI.Labor
{
    /// <summary>
    /// OpenJobLaborSettings is a detached copy the user edits; the job's own LaborConfiguration is
    /// replaced only in SaveOpenJobDefaults.
    /// </summary>
    public class JobLaborCurrentSettingsViewModel : BindableBase
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        private JobLaborSettingsViewModel _openJobLaborSettings;
        private string _validationMessage;
        private bool _isBusy;
        /// <summary>
        /// Incremented at the start of every choices load, and a load applies its result only if
        /// the counter still holds its value. Example: load A takes 1, load B starts and takes 2,
        /// and when A's fetch returns 1 != 2, so A discards its rulesets.
        /// </summary>
        private int _laborConfigurationChoicesVersion;
        
        public JobLaborCurrentSettingsViewModel(IErrorLogger errorLogger, IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IMessageDialog messageDialog )
        {
            _errorLogger = errorLogger;
            _appService = appService;
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;

            // Loaded before subscribing, so a job that is already open when the view model is
            // built is shown at once.
            LoadJobLaborSettings();

            _eventAggregator.GetEvent<JobOpenedEvent>().Subscribe(OnJobOpened, ThreadOption.UIThread);
            // A content sync is handled like a fresh open, so any unsaved edits in the copy are
            // replaced by the job's current configuration.
            _eventAggregator.GetEvent<JobContentSyncedEvent>().Subscribe(OnJobOpened, ThreadOption.UIThread);
            _eventAggregator.GetEvent<JobClosedEvent>().Subscribe(OnJobClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(OnLaborConfigurationsChanged, ThreadOption.UIThread);
        }

        private void OnLaborConfigurationsChanged()
        {
            // Only the ruleset choices are refreshed here; the settings copy being edited is kept.
            LoadLaborConfigurationChoicesAsync();
        }

        private void OnJobOpened( Job job)
        {
            ValidationMessage = null;
            LoadJobLaborSettings();
            RaisePropertyChanged(nameof(HasJob));
        }

        private void OnJobClosed()
        {
            ValidationMessage = null;
            LoadJobLaborSettings();
            RaisePropertyChanged(nameof(HasJob));
        }

        /// <summary>
        /// HasJob is computed rather than stored, so the job handlers raise its change notification
        /// by hand.
        /// </summary>
        public bool HasJob => _appService.Job != null;

        public JobLaborSettingsViewModel OpenJobLaborSettings
        {
            get => _openJobLaborSettings;
            set => SetProperty( ref _openJobLaborSettings, value);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty( ref _validationMessage, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty( ref _isBusy, value);
        }

        private DelegateCommand<bool?> _saveOpenJobDefaultsCommand;
        /// <summary>
        /// Created on first access and then reused; SaveOpenJobDefaults receives the bool?
        /// parameter but does not read it.
        /// </summary>
        public DelegateCommand<bool?> SaveOpenJobDefaultsCommand =>
            _saveOpenJobDefaultsCommand ?? (_saveOpenJobDefaultsCommand = new DelegateCommand<bool?>( SaveOpenJobDefaults ));

        // ---------------- Methods ----------------

        public void LoadJobLaborSettings()
        {
            try
            {
                IsBusy = true;

                if ( _appService.Job != null )
                {
                    // Editing a deep copy keeps changes off the job until saved; a job with no
                    // configuration leaves OpenJobLaborSettings null.
                    var settingsCopy = _appService.Job.LaborConfiguration?.DeepCopy();
                    OpenJobLaborSettings = settingsCopy != null
                        ? new JobLaborSettingsViewModel( settingsCopy )
                        : null;
                }
                else
                {
                    OpenJobLaborSettings = null;
                }

                // Not awaited, so IsBusy covers only the synchronous rebuild and is cleared before
                // the rulesets arrive.
                _ = LoadLaborConfigurationChoicesAsync();
            }
            catch ( Exception ex )
            {
                _errorLogger.Catch( ex, true );
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadLaborConfigurationChoicesAsync()
        {
            int version = ++_laborConfigurationChoicesVersion;
            // Captured so that, after the await, the result is applied only if this same settings
            // instance is still the open one.
            var settings = OpenJobLaborSettings;

            // The counter was already bumped, so even with nothing to fill, any earlier pending
            // load will now discard its result.
            if ( settings == null )
                return;

            try
            {
                // A missing job or vendor is treated as non-metric.
                bool isMetric = _appService.Job?.Vendor?.IsMetric ?? false;
                var rulesets = await _apiClient.LaborRulesets.GetAllAsync();

                if ( version != _laborConfigurationChoicesVersion || settings != OpenJobLaborSettings )
                    return;

                settings.LaborConfigurationChoices = new ObservableCollection<LaborRulesetViewModel>(
                    rulesets
                        .Where(ruleset => ruleset.IsMetric == isMetric)
                        .OrderBy(ruleset => ruleset.Name)
                        .Select(ruleset => new LaborRulesetViewModel(ruleset))
                );
            }
            catch ( Exception ex )
            {
                await _errorLogger.Catch( ex, true );
            }
        }

        private async void SaveOpenJobDefaults(bool? parameter )
        {
            ValidationMessage = null;
            // Declining the prompt leaves the job and the copy untouched.
            if ( !_messageDialog.Prompt( "Overwrite current Job Labor Settings?", "Confirm Save" ) )
            {
                return;
            }

            var openJobLaborSettings = OpenJobLaborSettings;
            if ( openJobLaborSettings == null )
            {
                ValidationMessage = "laborSettings cannot be null.";
                return;
            }
            var validator = new JobLaborSettingsValidator();
            // Only the first error is shown when several rules fail.
            var validationResult = validator.Validate( openJobLaborSettings.ToModel() );
            if ( !validationResult.IsValid )
            {
                ValidationMessage = validationResult.Errors.First().ErrorMessage;
                return;
            }

            var job = _appService.Job;
            if (job != null)
            {
                // Kept so the in-memory job can be reverted if the server update throws, leaving
                // it matching what was stored.
                var previousConfiguration = job.LaborConfiguration;
                job.LaborConfiguration = openJobLaborSettings.ToModel();

                try
                {
                    await _apiClient.JobPatchClient.UpdateJob(job);
                }
                catch ( Exception ex )
                {
                    job.LaborConfiguration = previousConfiguration;
                    await _errorLogger.Catch( ex, true );
                    return;
                }

                _eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);

                // Every elevation is flagged dirty before processing, since the labor
                // configuration they were last processed with has changed.
                job.Elevations.ForEach( e => { e.IsDirty = true; } );
                try
                {
                    // A processing failure is only logged; the configuration already saved on the
                    // server stays, and the reload below still runs.
                    await _appService.ProcessElevations( 40, false );
                }
                catch ( Exception ex )
                {
                    await _errorLogger.Catch( ex, true );
                }
                // Rebuilds the copy from the newly saved configuration and refreshes the ruleset
                // choices.
                LoadJobLaborSettings();
            }
            else
            {
                ValidationMessage = $"Job cannot be null.";
            }
        }

    }

}
