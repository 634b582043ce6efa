/*
 * Exposes to COM a check of a proposed job name, reporting the outcome as a string.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Services.Data.Validation
{
    [ComVisible(true)]
    [Guid("6A7B656C-B516-40A9-8774-C57FFB6161B0")]
    public interface IJobValidator
    {
        string ValidateJobName(string jobname);
    }
}
