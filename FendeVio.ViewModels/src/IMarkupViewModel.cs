/*
 * Defines a COM-visible contract for markup totals: five decimal amounts, each paired by name with
 * an IsOverriden flag. A separate dispatch-only events interface declares PropertyChanged as
 * DispId 1, so COM clients can sink change notices by property name.
 */
using System.Runtime.InteropServices;

namespace FendeVio.ViewModels
{
    // Interface IMarkupViewModel
    [Guid("D160C607-0F9A-45C3-AE08-0E49B18EE161")]
    [ComVisible(true)]
    public interface IMarkupViewModel
    {
        // Property StockTotalIsOverriden
        bool StockTotalIsOverriden { get; set; }

        // Property DoorTotalIsOverriden
        bool DoorTotalIsOverriden { get; set; }

        // Property MiscPartsTotalIsOverriden
        bool MiscPartsTotalIsOverriden { get; set; }

        // Property GlassTotalIsOverriden
        bool GlassTotalIsOverriden { get; set; }

        // Property JobLaborIsOverriden
        bool JobLaborIsOverriden { get; set; }

        // Property StockTotal
        decimal StockTotal
        {
            // Currency marshaling passes the decimal to COM as an OLE Automation CY, a 64-bit
            // integer scaled by 10,000. Only four fractional digits cross the boundary, and
            // amounts beyond about ±922 trillion cannot be converted.
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            // The same CY conversion and limits apply to values that COM clients assign. The other
            // four totals are marshaled the same way in both directions.
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        // Property DoorTotal
        decimal DoorTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        // Property MiscPartsTotal
        decimal MiscPartsTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        // Property GlassTotal
        decimal GlassTotal
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }

        // Property JobLabor
        decimal JobLabor
        {
            [return: MarshalAs(UnmanagedType.Currency)]
            get;
            [param: MarshalAs(UnmanagedType.Currency)]
            set;
        }
    }

    // Interface IMarkupViewModelEvents
    [Guid("B265452E-5003-4307-A3ED-AAD773820530")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMarkupViewModelEvents
    {
        // Events
        [DispId(1)]
        void PropertyChanged(string propertyName);
    }
}
