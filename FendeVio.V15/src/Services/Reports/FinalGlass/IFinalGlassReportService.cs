/*
 * Computes the glass cost total and glass area over a LiteList, and offers DebugLites.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Reports.FinalGlass
{
    [Guid("fcae81a2-de2c-40e3-b609-a908d327388d")]
    [ComVisible(true)]
    public interface IFinalGlassReportService
    {
        /// <summary>
        /// Marshalled to COM as CURRENCY, a fixed-point value with four decimal places.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Currency)]
        decimal CalculateGlassTotal(LiteList lites);
        double CalculateAreaOfGlass(LiteList lites);
        void DebugLites(LiteList lites);
    }
}
