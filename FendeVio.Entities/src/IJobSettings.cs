using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    /// <summary>
    /// How to price packages
    /// </summary>
    [ComVisible(true)]
    [Guid("CA8744D6-950C-4F6C-B653-DD14D0413E5C")]
    public interface IJobSettings
    {
        /// <summary>
        /// Is Job Package pricing Prorated or Held ?
        /// </summary>
        bool ProratePackagePrices { get; set; }
    }
}
