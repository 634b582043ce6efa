using System;

namespace FendeVio.Services
{
    /// <summary>
    /// A job that cannot be exported as it stands (for example an elevation's frame type missing from the
    /// catalog); the message tells the user why.
    /// </summary>
    public class JobExportException : Exception
    {
        public JobExportException(string message) : base(message)
        {
        }
    }
}
