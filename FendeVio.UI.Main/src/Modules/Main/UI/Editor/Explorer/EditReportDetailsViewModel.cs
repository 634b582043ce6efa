/*
 * Lets the user edit the current job's estimator, company, phone and email. OnNavigatedTo copies
 * these values from the app service's job into bindable properties, and Save writes them back onto
 * the same job object. Save then patches the job through the API client, publishes JobUpdatedEvent
 * with that job and navigates back. WindowManager starts null and must be set from outside before
 * Cancel or Save runs, because both call GoBack on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Modules.Main.Services;
using FendeVio.Models;
using FendeVio.UI.Common.Prism;


namespace FendeVio.Modules.Main.UI.Editor.Explorer
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Per Prism.")]
    internal class EditReportDetailsViewModel : BindableBase, IWindowManagerAware, INavigationAware
    {
        private readonly IAppService _appService;
        private readonly IApiClient _apiClient;
        public readonly IEventAggregator _eventAggregator;
        private readonly IErrorLogger _errorLogger;

        public EditReportDetailsViewModel(IAppService appService, IApiClient apiClient, IEventAggregator eventAggregator, IErrorLogger errorLogger)
        {
            _appService = appService;
            _apiClient = apiClient;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;

            // Left null here; whoever hosts the view assigns it through the IWindowManagerAware
            // property.
            WindowManager = null;
        }

        public IWindowManager WindowManager { get; set; }

        private string _title = "Edit Report Details";
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private string _estimator;
        public string Estimator
        {
            get => _estimator;
            set => SetProperty(ref _estimator, value);
        }

        private string _company;
        public string Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }

        private string _phone;
        public string Phone
        {
            get => _phone;
            set => SetProperty(ref _phone, value);
        }

        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// Throws when no job is loaded. Each visit overwrites all four fields and the title from
        /// the job, so unsaved edits from an earlier visit are dropped.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var job = _appService.Job;
            if (job == null)
            {
                throw new InvalidOperationException(@"Cannot navigate to EditReportDetailsViewModel while the AppService.Job is null.");
            }

            Title = "Edit Report Details";
            Estimator = job.Estimator;
            Company = job.CompanyName;
            Phone = job.Phone;
            Email = job.Email;
        }

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Created on first access, and the same command instance is returned after that.
        /// </summary>
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(Cancel);
        private void Cancel()
        {
            WindowManager.GoBack();
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ??= new DelegateCommand(Save);
        /// <summary>
        /// The job's properties are changed before the API call. If UpdateJob throws, the in-memory
        /// job still holds the edited values, but no event is published and the view stays open.
        /// </summary>
        private async void Save()
        {
            var job = _appService.Job;
            if (job == null)
            {
                // With no job loaded there is nothing to save, so the command does nothing.
                return;
            }

            try
            {
                job.Estimator = Estimator;
                job.CompanyName = Company;
                job.Phone = Phone;
                job.Email = Email;

                await _apiClient.JobPatchClient.UpdateJob(job);
                // Publishing happens only after the patch succeeds, so subscribers never hear
                // about an update the server rejected.
                _eventAggregator.GetEvent<JobUpdatedEvent>().Publish(job);

                WindowManager.GoBack();
            }
            catch (Exception ex)
            {
                // The job id and name go into the log context so the failure can be traced to a
                // job; the user stays on the view and can retry or cancel.
                _errorLogger.Catch2(ex, true, new Dictionary<string, object>
                {
                    {"JobId", job.Id},
                    {"JobName", job.Name},
                });
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this same instance for every navigation to the view,
        /// which is why OnNavigatedTo reloads all fields.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        public void OnNavigatedFrom(NavigationContext navigationContext) { }
    }

}
