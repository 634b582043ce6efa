/*
 * COM-visible contract with a no-argument start method and a method taking an IntList of elevation
 * ids for a framing system swap.
 */
using System.Runtime.InteropServices;
using FendeVio.Entities;

namespace FendeVio.Services
{
    [Guid("95548AF8-C4BF-495D-8076-1496A223329B")]
    [ComVisible(true)]
    public interface IElevationFramingSystemSwapAction
    {
        void StartSwapAction();
        void PromptForFramingSystemAndApplyToElevations(IntList elevationIds);
    }
}
