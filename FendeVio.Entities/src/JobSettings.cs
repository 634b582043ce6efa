using System.Runtime.InteropServices;

// ReSharper disable once CheckNamespace
namespace FendeVio.Entities
{
    /// <summary>
    /// Settings that can differ per job.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("70A4D2D3-E20C-4229-BB42-CD2AEA6B991C")]
    public class JobSettings : IJobSettings
    {
        /// <summary>
        /// Per-job setting also present in UserDefaults, exposed to COM through IJobSettings.
        /// </summary>
        public bool ProratePackagePrices { get; set; }
    }
}
