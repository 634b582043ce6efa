/*
 * Exception that carries a Severity value next to its message and inner exception; the severity
 * stays settable after construction.
 */
using System;

namespace FendeVioCore.Errors
{
    public class ElevationError : Exception
    {
        public Severity Severity { get; set; }

        public ElevationError(string message, Exception innerException, Severity severity)
            : base(message, innerException)
        {
            Severity = severity;
        }
    }
}
