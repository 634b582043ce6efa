/*
 * Describes a single framing component part to COM as a dual interface, linking it to its
 * component and system by id. Its members carry no DispId attributes, so the runtime assigns their
 * dispatch ids.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
namespace FendeVio.UI.Controls.FramingSystem
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("1D378767-7202-4A60-B771-AAD58CC15ADA")]
    public interface IComponentPartViewModel
    {
        int PartId { get; set; }
        string PartNumber { get; set; }
        string Description { get; set; }
        double LengthAdjustment { get; set; }
        int Index { get; set; }
        int Quantity { get; set; }
        int ComponentId { get; set; }
        int SystemId { get; set; }
        void SetPartNumberAndLengthFromString(string input, int precision);
    }
}
