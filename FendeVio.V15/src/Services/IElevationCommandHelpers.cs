/*
 * COM-visible contract for finding the highest horizontal Y in an elevation. The panelsToSearch
 * list defaults to null, which COM sees as an optional parameter.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("75951149-7594-4163-90EC-5202946CE238")]
    [ComVisible(true)]
    public interface IElevationCommandHelpers
    {
        double FindTheHighestHorizontalYInAnElevation(Elevation elevation, IntList panelsToSearch = null);
    }
}
