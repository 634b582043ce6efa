namespace FendeVio.Modules.Main.UI.Editor.Explorer
{

    /// <summary>
    /// Values match the Win32 MONITOR_DEFAULTTO* flags passed to MonitorFromPoint and
    /// MonitorFromWindow, so they must not change.
    /// </summary>
    public enum MONITOR : uint
    {
        DEFAULTTONULL = 0x00000000,     // Return NULL if no monitor found
        DEFAULTTOPRIMARY = 0x00000001,  // Return primary monitor if no monitor found
        DEFAULTTONEAREST = 0x00000002,  // Return nearest to pt monitor if found
    }

    /// <summary>
    /// Identifies the DPI setting to query for a monitor; mirrors the <c>MONITOR_DPI_TYPE</c>
    /// enumeration defined in ShellScalingApi.h.
    /// </summary>
    public enum MONITOR_DPI_TYPE : uint
    {
        /// <summary>
        /// Effective DPI includes the user scale setting and is the value used for layout.
        /// </summary>
        MDT_EFFECTIVE_DPI = 0,
        MDT_ANGULAR_DPI = 1,
        MDT_RAW_DPI = 2
    }
}
