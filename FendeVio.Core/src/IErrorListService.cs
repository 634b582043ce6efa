using System.Collections.Generic;

namespace FendeVio.Core
{
    /// <summary>
    /// The current job's errors and warnings, by code, for the job or for one elevation.
    /// </summary>
    public interface IErrorListService
    {
        IReadOnlyList<JobError> JobErrors { get; }
        bool JobHasErrorsPrompt();
        void EnsureJobError(string code, ErrorSeverity severity = ErrorSeverity.Error, params object[] data);
        void AddJobError(JobError error);
        void AddJobError(string code, ErrorSeverity severity, params object[] data);
        void AddElevationError(string elevationId, string code, ErrorSeverity severity = ErrorSeverity.Error, params object[] data);
        void RemoveErrorsByCode(string code);
        void AddElevationErrorWithExtraDistinction(string elevationId, string code, ErrorSeverity severity, string distinction, params object[] data);
        bool ElevationAlreadyContainsThisError(string elevationId, string code, string distinction = null);
        void ClearAllErrors();
        void ClearJobError(string code);
        void ClearErrorsForElevation(string elevationId);
        /// <summary>Shows the refusal of a 403 response (its body, the server's forbidden details).</summary>
        void ShowPermissionDeniedDialog(string response);
    }
}
