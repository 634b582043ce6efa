/*
 * Enums mirroring the Win32 MONITOR_DEFAULTTO flags and MONITOR_DPI_TYPE values, numerically
 * identical.
 */
using System.Windows;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public enum MONITOR : uint
{
    DEFAULTTONULL = 0,
    DEFAULTTOPRIMARY = 1,
    DEFAULTTONEAREST = 2,
}

public enum MONITOR_DPI_TYPE : uint
{
    MDT_EFFECTIVE_DPI = 0,
    MDT_ANGULAR_DPI = 1,
    MDT_RAW_DPI = 2,
}
