/*
 * Grid row built from a JobError and an elevation display name. Severity keeps the error's own
 * severity, while GridSeverity is the displayed severity: it starts equal to Severity and is
 * switched to Silenced by the view model. Only GridSeverity raises a change notification.
 */
using Prism.Mvvm;
using FendeVio.Core;
using FendeVio.UI.Common;

namespace FendeVio.Modules.Main.UI.Errors
{
    public class ValidationErrorRow : BindableBase
    {
        public ValidationErrorRow(JobError error, string elevationName)
        {
            Code = error.Code;
            Error = error.Error;
            Resolution = error.Resolution;
            ElevationName = elevationName;
            this.Severity = error.Severity;
            this._gridSeverity = error.Severity;
        }

        public string ElevationName { get; set; }
        public string Error { get; set; }
        public string Resolution { get; set; }
        public string Code { get; set; }
        public bool Silenced { get; set; }
        public ErrorSeverity Severity { get; set; }


        ErrorSeverity _gridSeverity;
        public ErrorSeverity GridSeverity
        {
            get => _gridSeverity;
            set => SetProperty(ref _gridSeverity, value);
        }

    }
}
