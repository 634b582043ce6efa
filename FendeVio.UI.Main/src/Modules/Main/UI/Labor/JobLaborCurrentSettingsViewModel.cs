/*
 * Holds an editable copy of the open job's labor settings and saves it back to the job. Opening or
 * syncing a job rebuilds the editable copy, and closing a job clears it. Each rebuild also starts
 * a background load of the labor ruleset choices, keeping only rulesets whose metric flag matches
 * the job vendor's. Saving asks for confirmation and validates the copy. It then patches the job
 * through the API, publishes JobUpdated, marks every elevation dirty, reprocesses the elevations
 * and reloads the copy from the saved model.
 */
using FluentValidation;
using CalvaVex.MVVM.Dialogs;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using FendeVio.Core.Extensions;
using FendeVio.Core.Infrastructure;
using FendeVio.Core.Processing;
using FendeVio.Core.Services;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Models.Validators;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Editor;

namespace FendeVio.Modules.Main.UI.Labor
{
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

        public JobLaborCurrentSettingsViewModel(IErrorLogger errorLogger, IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IMessageDialog messageDialog)
        {
            _errorLogger = errorLogger;
            _appService = appService;
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;

            // The settings are loaded before any event subscription, so a job that was already
            // open when this view model is built still appears.
            LoadJobLaborSettings();


            _eventAggregator.GetEvent<JobOpenedEvent>().Subscribe(OnJobOpened, ThreadOption.UIThread);
            // A content sync reuses the open handler, so it replaces the current copy and discards
            // any unsaved edits in it.
            _eventAggregator.GetEvent<JobContentSyncedEvent>().Subscribe(OnJobOpened, ThreadOption.UIThread);
            // Unlike the other subscriptions, this one passes no ThreadOption, so by Prism's
            // default it runs on the publisher's thread.
            _eventAggregator.GetEvent<JobClosedEvent>().Subscribe(OnJobClosed);
            _eventAggregator.GetEvent<LaborConfigurationsChangedEvent>().Subscribe(OnLaborConfigurationsChanged, ThreadOption.UIThread);
        }


        private void OnLaborConfigurationsChanged()
        {
            // The task is not awaited; LoadLaborConfigurationChoicesAsync logs its own exceptions.
            _ = LoadLaborConfigurationChoicesAsync();
        }

        private void OnJobOpened(Job job)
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

        public bool HasJob => _appService.Job != null;

        public JobLaborSettingsViewModel OpenJobLaborSettings
        {
            get => _openJobLaborSettings;
            set
            {
                SetProperty(ref _openJobLaborSettings, value);
            }
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set
            {
                SetProperty(ref _validationMessage, value);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref _isBusy, value);
            }
        }

        #region Commands


        /// <summary>
        /// Each choices load increments this counter, so only the most recently started load may
        /// apply its results.
        /// </summary>
        private int _laborConfigurationChoicesVersion;

        private DelegateCommand<bool?> _saveOpenJobDefaultsCommand;
        public DelegateCommand<bool?> SaveOpenJobDefaultsCommand => _saveOpenJobDefaultsCommand ?? (_saveOpenJobDefaultsCommand = new DelegateCommand<bool?>(SaveOpenJobDefaults));

        public void LoadJobLaborSettings()
        {
            try
            {
                // IsBusy covers only the synchronous rebuild. The choices load started below is
                // not awaited, so IsBusy is already false again before the rulesets arrive.
                IsBusy = true; 

                if (_appService.Job != null)
                {
                    // A null LaborConfiguration, or a DeepCopy result that is not LaborSettings,
                    // leaves OpenJobLaborSettings null. The choices load then returns without
                    // doing anything.
                    OpenJobLaborSettings = _appService.Job.LaborConfiguration?.DeepCopy() is LaborSettings settings
                        ? new JobLaborSettingsViewModel(settings)
                        : null;
                }
                else
                {
                    OpenJobLaborSettings = null;
                }

                _ = LoadLaborConfigurationChoicesAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.Catch(ex, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadLaborConfigurationChoicesAsync()
        {
            // The version and the settings instance are captured before the await, so the code
            // after it can tell whether a newer load or a different job has taken over.
            int version = ++_laborConfigurationChoicesVersion;
            JobLaborSettingsViewModel settings = OpenJobLaborSettings;

            if (settings == null)
            {
                return;
            }

            try
            {
                // When there is no job or no vendor, isMetric is false, and only non-metric
                // rulesets are offered.
                bool isMetric = _appService.Job?.Vendor?.IsMetric == true;
                var laborRulesets = await _apiClient.LaborRulesets.GetAllAsync();

                // For example, if a job sync starts a second load while the first is still
                // fetching, the counter goes from 1 to 2. The first load then sees 1 != 2 and
                // drops its result.
                if (version != _laborConfigurationChoicesVersion || settings != OpenJobLaborSettings)
                {
                    return;
                }

                settings.LaborConfigurationChoices = new(
                    laborRulesets
                        .Where(ruleset => ruleset.IsMetric == isMetric)
                        .OrderBy(ruleset => ruleset.Name)
                        .Select(ruleset => new LaborRulesetViewModel(ruleset)));
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// The parameter is not read. Every await in this method sits inside a try/catch, so this
        /// async void handler does not let those exceptions escape.
        /// </summary>
        private async void SaveOpenJobDefaults(bool? parameter)
        {
            ValidationMessage = null;

            // The confirmation prompt comes before the null and validation checks, so the user is
            // asked even when nothing can be saved.
            if (!_messageDialog.Prompt("Overwrite current Job Labor Settings?", "Confirm Save"))
                return;

            if (OpenJobLaborSettings is not JobLaborSettingsViewModel vm)
            {
                ValidationMessage = "laborSettings cannot be null.";
                return;
            }

            var validator = new JobLaborSettingsValidator();
            var result = validator.Validate(vm.ToModel());

            if (!result.IsValid)
            {
                // Only the first validation error is shown, even when there are several.
                ValidationMessage = result.Errors.First().ErrorMessage;
                return;
            }

            if (_appService.Job is Job job)
            {
                // The job's configuration is replaced before the API call. If UpdateJob throws,
                // the job gets back its previous configuration.
                var previousConfiguration = job.LaborConfiguration;
                job.LaborConfiguration = vm.ToModel();

                try
                {
                    await _apiClient.JobPatchClient.UpdateJob(job);
                }
                catch (Exception ex)
                {
                    job.LaborConfiguration = previousConfiguration;
                    await _errorLogger.Catch(ex);
                    return;
                }

                // JobUpdated is published only after a successful patch. A failure in
                // ProcessElevations is logged but leaves the saved configuration in place.
                _eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);
                job.Elevations.ForEach(e => e.IsDirty = true);

                try
                {
                    await _appService.ProcessElevations();
                }
                catch (Exception ex)
                {
                    await _errorLogger.Catch(ex);
                }

                // This rebuilds the editable copy from the job's new configuration and reloads the
                // ruleset choices.
                LoadJobLaborSettings(); // updated model
            }
            else
            {
                ValidationMessage = "Job cannot be null.";
                return;
            }

        }

        #endregion



    }
}
