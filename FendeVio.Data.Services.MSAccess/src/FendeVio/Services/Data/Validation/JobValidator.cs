using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services.Data.Validation
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("A3BE2EE1-7D66-42A5-A213-B089E80F6805")]
    [ComDefaultInterfaceAttribute(typeof(IJobValidator))]
    public class JobValidator : IJobValidator
    {
        /// <summary>
        /// This method takes in a string
        /// and replaces each character that is
        /// not allowed for Windows 7 or MSAccess
        /// names with an underscore.
        /// </summary>
        /// <param name="jobname"></param>
        /// <returns></returns>
        public string ValidateJobName(string jobname)
        {
            // Each forbidden character becomes one underscore, so the length never changes. For
            // example, "A/B:C" becomes "A_B_C". A null name throws.
            return jobname.Replace('/', '_')
                        .Replace('\\', '_')
                        .Replace('\'', '_')
                        .Replace('"', '_')
                        .Replace(':', '_')
                        .Replace('<', '_')
                        .Replace('=', '_')
                        .Replace('>', '_')
                        .Replace(',', '_')
                        .Replace('|', '_')
                        .Replace('?', '_')
                        .Replace('*', '_');
        }
    }
}
