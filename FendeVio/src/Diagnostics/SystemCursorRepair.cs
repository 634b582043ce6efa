using System.Runtime.InteropServices;

namespace FendeVio.App.Diagnostics;

/// <summary>
/// Self-heals the SYSTEM mouse cursors when standard cursors fail to load.
///
/// If every standard cursor loads, nothing is changed. Otherwise the default cursor scheme is
/// restored via SPI_SETCURSORS and the cursors are checked again. Per-user, no elevation needed.
/// </summary>
public static class SystemCursorRepair
{
    /// <summary>
    /// Returned to the caller together with a detail string; the enum members are the only possible
    /// outcomes.
    /// </summary>
    public enum Outcome
    {
        Healthy,          // all standard cursors already load
        Repaired,         // were broken; SPI_SETCURSORS restored them
        RepairFailed,     // were broken; still broken after the repair attempt
        CheckFailed       // could not examine the cursors at all
    }

    private const uint SPI_SETCURSORS = 0x0057;
    private const uint SPIF_SENDCHANGE = 0x0002;

    // Standard cursor IDs usable with LoadCursor(NULL, id).
    private static readonly (int Id, string Name)[] StandardCursors =
    {
        (32512, "Arrow"),
        (32649, "Hand"),
        (32513, "IBeam"),
        (32651, "Help"),
        (32642, "SizeNWSE"),
        (32644, "SizeWE"),
        (32645, "SizeNS"),
        (32646, "SizeAll")
    };

    /// <summary>
    /// A null hInstance with an integer resource ID loads a system cursor. A zero handle means that
    /// cursor is treated as broken.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

    /// <summary>
    /// The return value is ignored; success is judged only by re-checking the cursors afterwards.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

    /// <summary>
    /// Checks the standard cursors and restores the defaults when any of them is broken, and
    /// reports what it found. <paramref name="detail"/> carries the before state and any failures.
    /// </summary>
    public static Outcome EnsureSystemCursorsLoadable(out string detail)
    {
        try
        {
            List<string> brokenBefore = FindBrokenCursors();

            if (brokenBefore.Count == 0)
            {
                detail = "all cursors loadable";
                return Outcome.Healthy;
            }

            // Only set when a repair is attempted; Repaired returns with just the before list.
            detail = "broken before repair: " + string.Join(", ", brokenBefore);

            // uiAction SPI_SETCURSORS, uiParam 0, pvParam NULL, fWinIni SPIF_SENDCHANGE.
            SystemParametersInfo(SPI_SETCURSORS, 0u, IntPtr.Zero, SPIF_SENDCHANGE);

            List<string> brokenAfter = FindBrokenCursors();

            if (brokenAfter.Count == 0)
            {
                return Outcome.Repaired;
            }

            detail += "; still broken after repair: " + string.Join(", ", brokenAfter);
            return Outcome.RepairFailed;
        }
        catch (Exception ex)
        {
            detail = "check failed: " + ex.Message;
            // Exceptions here include a failure to load user32 or the entry point.
            return Outcome.CheckFailed;
        }
    }

    private static List<string> FindBrokenCursors()
    {
        List<string> broken = new List<string>();

        // Any single failed ID marks the whole set as broken and triggers a scheme-wide reset.
        foreach ((int id, string name) in StandardCursors)
        {
            if (LoadCursor(IntPtr.Zero, new IntPtr(id)) == IntPtr.Zero)
            {
                broken.Add(name);
            }
        }

        return broken;
    }
}
