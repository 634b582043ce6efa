/*
 * Exception that carries a Severity along with its message and inner exception. The Severity
 * setter is public, so handlers can change it after construction.
 */
using System;

namespace FendeVio.Services.Errors
{
    public class ElevationError : Exception
    {
        public ElevationError(string message, Exception innerException, Severity severity)
            : base(message, innerException)
        {
            this.Severity = severity;
        }

        public Severity Severity { get; set; }
    }
}
