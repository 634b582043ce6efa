/*
 * Keeps the running list of job and elevation errors. Each error is built from a code whose
 * message and resolution templates come from JobError's lookup tables and are filled in with
 * string.Format. Every add or clear publishes the payload-less ErrorsChangedEvent through Prism's
 * event aggregator so subscribers read JobErrors again; RemoveErrorsByCode publishes nothing. An
 * error is job-level when its ElevationId is null and elevation-level otherwise, which is what
 * ClearJobError and ClearErrorsForElevation filter on. JobHasErrorsPrompt shows a modal warning
 * when any Error-severity entry exists, and ShowPermissionDeniedDialog reports a refused server
 * action through the message dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalvaVex.MVVM.Dialogs;
using Prism.Events;

namespace FendeVio.Core
{
    public class ErrorListService : IErrorListService
    {
        /// <summary>
        /// Exposes the live list, not a snapshot. ClearAllErrors swaps in a new list, so a
        /// reference obtained before that call keeps the old entries.
        /// </summary>
        public IReadOnlyList<JobError> JobErrors => _jobErrors;

        public ErrorListService(IEventAggregator eventAggregator, IMessageDialog messageDialog)
        {
            _jobErrors = new List<JobError>();
            _eventAggregator = eventAggregator;
            _messageDialog = messageDialog;
        }

        /// <summary>
        /// Returns false without any UI when the warning was turned off earlier in this instance or
        /// when no entry has Error severity. Otherwise it blocks on a modal dialog and returns the
        /// negation of the dialog's Result.
        /// </summary>
        public bool JobHasErrorsPrompt()
        {
            if (!_disableWarningForSession)
            {
                if (JobErrors.Any(er => er.Severity == ErrorSeverity.Error))
                {
                    // The owner is whichever application window is active at this moment, or null
                    // when none is.
                    var window = new System.Windows.Window
                    {
                        Owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().FirstOrDefault(w => w.IsActive),
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                        Width = 500,
                        Height = 240,
                        Title = "Data might be missing."
                    };
                    
                    var view = new JobAlertWarningDialog(window);
                    window.Content = view;
                    // ShowDialog's return value is discarded; only the view's own properties
                    // decide the outcome.
                    window.ShowDialog().Equals(true);

                    // Once the view reports true here, every later call returns false straight
                    // away for the life of this service.
                    _disableWarningForSession = view.DisableWarningForSession;
                    return !view.Result;
                }
            }
            return false;
        }

        /// <summary>
        /// Only add the error if there isn't already an existing error with the same code.
        /// </summary>
        public void EnsureJobError(string code, ErrorSeverity severity, params object[] data)
        {
            // Matching is by code alone, so an existing error with this code on any elevation
            // blocks a new one.
            var existingError = _jobErrors.Any(err => err.Code == code);
            if (!existingError)
            {
                var message = GetErrorMessageFromCode(code);
                var resolution = GetErrorResolutionFromCode(code);
                // string.Format throws FormatException when a template refers to more arguments
                // than data supplies. The unknown-code fallback has no placeholders, so data is
                // ignored there.
                var msg = string.Format(message, data);
                var res = string.Format(resolution, data);

                _jobErrors.Add(new JobError(code,msg, res, severity));
            }
            // Published even when nothing was added.
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Stores the given error as is, with no template lookup or duplicate check.
        /// </summary>
        public void AddJobError(JobError error)
        {
            _jobErrors.Add(error);
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Unlike EnsureJobError, this adds another entry even when the code is already listed.
        /// </summary>
        public void AddJobError(string code, ErrorSeverity severity, params object[] data)
        {
            var message = GetErrorMessageFromCode(code);
            var resolution = GetErrorResolutionFromCode(code);
            var msg = string.Format(message, data);
            var res = string.Format(resolution, data);

            _jobErrors.Add(new JobError(code, msg, res, severity));
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        public void AddElevationError(string elevationId, string code, ErrorSeverity severity, params object[] data)
        {
            var message = GetErrorMessageFromCode(code);
            var resolution = GetErrorResolutionFromCode(code);
            var msg = string.Format(message, data);
            var res = string.Format(resolution, data);

            // ExData keeps the raw format arguments alongside the formatted text.
            _jobErrors.Add(new JobError(code, msg, res, severity) { ElevationId = elevationId, ExData = data });
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Removes job-level and elevation-level entries with the code alike, and publishes no
        /// ErrorsChangedEvent.
        /// </summary>
        public void RemoveErrorsByCode(string code)
        {
            _jobErrors.RemoveAll(x => x.Code == code);
        }

        public void AddElevationErrorWithExtraDistinction(string elevationId, string code, ErrorSeverity severity, string distinction, params object[] data)
        {
            var message = GetErrorMessageFromCode(code);
            var resolution = GetErrorResolutionFromCode(code);
            var msg = string.Format(message, data);
            var res = string.Format(resolution, data);

            // Distinction lets one elevation hold several errors with the same code; ExData is not
            // set here.
            _jobErrors.Add(new JobError(code, msg, res, severity) { ElevationId = elevationId, Distinction = distinction });
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// A null distinction matches any entry with this elevation and code. A non-null
        /// distinction needs an exact Distinction match, so an entry whose Distinction is null does
        /// not count.
        /// </summary>
        public bool ElevationAlreadyContainsThisError(string elevationId, string code, string distinction = null)
        {
            var matches = _jobErrors.Where(error => error.ElevationId == elevationId && error.Code == code);
            if (matches.Any())
            {
                if(distinction != null)
                {
                    foreach (var m in matches)
                    {
                        if (m.Distinction == distinction)
                            return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public void ClearAllErrors()
        {
            _jobErrors = new List<JobError>();
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Removes all job-level errors that have 'code'
        /// </summary>
        /// <param name="code"></param>
        public void ClearJobError(string code)
        {
            // Entries with an ElevationId are kept even when their code matches.
            _jobErrors.RemoveAll(e => e.Code == code && e.ElevationId == null);
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Removes all errors that have 'elevationId'
        /// </summary>
        /// <param name="elevationId"></param>
        public void ClearErrorsForElevation(string elevationId)
        {
            _jobErrors.RemoveAll(e => e.ElevationId == elevationId);
            _eventAggregator.GetEvent<ErrorsChangedEvent>().Publish();
        }

        /// <summary>
        /// Unlisted codes get a generic message here and an empty resolution below.
        /// </summary>
        private static string GetErrorMessageFromCode(string code)
        {
            return JobError.ErrorMessages.ContainsKey(code) 
                ? JobError.ErrorMessages[code] 
                : "Unknown error code";
        }

        private static string GetErrorResolutionFromCode(string code)
        {
            return JobError.ResolutionMessages.ContainsKey(code) 
                ? JobError.ResolutionMessages[code] 
                : "";
        }

        /// <summary>
        /// Tells the user an action was refused by the server (a 403): the server's message from the
        /// forbidden details in the response body when it has one, else a plain permission message.
        /// </summary>
        public void ShowPermissionDeniedDialog(string response)
        {
            FendeVio.Models.ForbiddenDetailsDto details = null;
            try
            {
                details = string.IsNullOrEmpty(response) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<FendeVio.Models.ForbiddenDetailsDto>(response);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                // A body that is not forbidden details still gets the plain message.
            }

            // A message that is empty or only whitespace falls back to the fixed text, just as
            // missing details do.
            var message = !string.IsNullOrWhiteSpace(details?.Message)
                ? details.Message
                : "You do not have permission to do this. Ask an administrator of your company account for access.";
            _messageDialog.ShowMessage(message, "Permission Denied");
        }

        /// <summary>
        /// Carries no payload; subscribers read JobErrors again when it fires.
        /// </summary>
        public class ErrorsChangedEvent : PubSubEvent
        {
        }

        private List<JobError> _jobErrors;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialog _messageDialog;
        /// <summary>
        /// Starts false and is only ever set from the dialog, so the choice lasts until this
        /// instance is discarded.
        /// </summary>
        private bool _disableWarningForSession;
    }
}
