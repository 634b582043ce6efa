/*
 * Backs a form for reporting a system configuration issue. Navigation passes a
 * SystemConfigurationIssueReportNavigationRequest under the "request" parameter; it prefills the
 * vendor name and subject and records whether the system is predefined. The submit command
 * validates the form, then builds a BugReport flagged as a configuration issue from the bound
 * fields and the current job. It sends the report through the API client, confirms with a message
 * box and navigates back through the window manager. IsBusy blocks the command while a submission
 * runs and is reset whatever the outcome.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Regions;
using System;
using FendeVio.Core.Infrastructure;
using FendeVio.Data.Services;
using FendeVio.Models;
using FendeVio.Modules.Main.Services;
using FendeVio.UI.Common.Extensions;
using FendeVio.UI.Common.Prism;

namespace FendeVio.UI.Main.UI.Feedback
{
    public class SystemConfigurationIssueReportViewModel : ValidatableBindableBase, IWindowManagerAware, INavigationAware
    {
        // Constructor Stuff

        readonly IErrorLogger _errorLogger;
        readonly IApiClient _apiClient;
        readonly IAppService _appService;

        public SystemConfigurationIssueReportViewModel(IErrorLogger errorLogger,
            IApiClient apiClient, IAppService appService)
        {
            _errorLogger = errorLogger;
            _apiClient = apiClient;
            _appService = appService;
        }

        public string Title { get; set; } = "Report Config. Issue";

        // Backing Fields

        private string _subject;
        private string _vendorName;
        private string _message;
        private string _callbackNumber;
        private string _errorMessage;

        private bool _isBusy;
        private DelegateCommand _submitCommand;

        // Properties

        public string Subject
        {
            get => _subject;
            set { base.SetProperty(ref _subject, value); }
        }

        public string VendorName
        {
            get => _vendorName;
            set { base.SetProperty(ref _vendorName, value); }
        }

        public string Message
        {
            get => _message;
            set { base.SetProperty(ref _message, value); }
        }

        public string CallbackNumber
        {
            get => _callbackNumber;
            set { base.SetProperty(ref _callbackNumber, value); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { base.SetProperty(ref _errorMessage, value); }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set { base.SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Nullable, so an unknown predefined status passes unchanged from the navigation request
        /// into the report.
        /// </summary>
        public bool? IsPredefinedSystem { get; private set; }

        /// <summary>
        /// Must be assigned before a submission succeeds, because a successful submit calls GoBack
        /// on it.
        /// </summary>
        public IWindowManager WindowManager { get; set; }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance, so OnNavigatedTo can run again on a
            // form that already has values.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Direct cast: a missing parameter or one of another type throws here or on the next
            // line, so callers must pass this request type.
            var request = (SystemConfigurationIssueReportNavigationRequest)navigationContext.Parameters["request"];

            // A null value leaves any existing text in place instead of clearing it, which matters
            // when the instance is reused.
            if (request.VendorName != null)
            {
                VendorName = request.VendorName;
            }
            if (request.Subject != null)
            {
                Subject = request.Subject;
            }

            // Unlike the two strings, this value is copied even when it is null.
            IsPredefinedSystem = request.IsPredefined;
        }


        /// <summary>
        /// The command is created once, on first access. ObservesProperty re-evaluates CanExecute
        /// whenever IsBusy changes, so a second submission cannot start while one is running.
        /// </summary>
        public DelegateCommand SubmitCommand => _submitCommand ??= new DelegateCommand(SubmitReport, () => !IsBusy)
            .ObservesProperty(() => IsBusy);

        /// <summary>
        /// async void lets the command call this method directly, but it leaves no task for a
        /// caller to observe, so exceptions from the body are caught below.
        /// </summary>
        private async void SubmitReport()
        {
            try
            {
                // IsBusy is set before validation so the command is blocked at once; the finally
                // block clears it on every path, including the early return when validation fails.
                IsBusy = true;

                // When validation fails, nothing is sent and GoBack is not called, so the form
                // stays open.
                if (!Validate()) { return; }

                BugReport newBugReport = new BugReport();

                newBugReport.IsConfigurationIssueReport = true;

                newBugReport.IsPredefined = IsPredefinedSystem;

                newBugReport.VendorName = VendorName;
                newBugReport.Subject = Subject;
                newBugReport.Message = Message;
                newBugReport.CallbackNumber = CallbackNumber;


                // The job is attached only when the app service exists and a job is currently set.
                if (_appService?.Job != null)
                {
                    newBugReport.Job = _appService.Job.DeepCopy();
                }

                await _apiClient.BugReports.SubmitAsync(newBugReport);

                // Reached only when SubmitAsync completes without throwing.
                System.Windows.MessageBox.Show("Report sent successfully.");

                // Navigating back happens only on success; after any failure the user stays on the
                // form with the text they entered.
                WindowManager.GoBack();
            }

            catch (Data.Contracts.ApiException apiException)
            {
                // Codes above 500, such as 502 or 503, are treated as server trouble: they are
                // shown to the user in ErrorMessage and not logged. A 500 or any lower code is
                // logged instead.
                if (apiException.StatusCode > 500)
                {
                    ErrorMessage = "The API server appears to be having issues. Please try again later or submit a report by email to support@valvotec.com";
                }
                else
                {
                    // The status code goes into the log entry's extra data so the failing response
                    // can be identified.
                    _errorLogger.Catch2(new Exception("Error while submitting user bug report.", apiException), true,
                        new System.Collections.Generic.Dictionary<string, object> { { "Response.StatusCode", apiException.StatusCode } });
                }
            }

            catch (Exception e)
            {
                // Any other exception, such as one raised while building the report or navigating
                // back, is logged and leaves ErrorMessage unchanged.
                _errorLogger.Catch2(new Exception("Error while submitting user bug report.", e), true);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Carries prefill values from the navigating caller to OnNavigatedTo; a null string means the
    /// form keeps its current value for that field.
    /// </summary>
    public class SystemConfigurationIssueReportNavigationRequest
    {
        public SystemConfigurationIssueReportNavigationRequest(string vendorName,
             string subject, bool? isPredefined)
        {
            VendorName = vendorName;
            Subject = subject;
            IsPredefined = isPredefined;
        }

        public string VendorName { get; set; }
        public string Subject { get; set; }
        public bool? IsPredefined { get; set; }
    }
}
