using System;

namespace FendeVio.Modules.Main.UI.Editor;

/// <summary>
/// An entrance whose panels are all fixed while the door frame needs a different width: the
/// elevation, its mark, the panel range the entrance covers and the two widths the conflict
/// dialog compares.
/// </summary>
public class FixedPanelEntranceConflictEventArgs : EventArgs
{
    public FixedPanelEntranceConflictEventArgs(string elevationId, string elevationMark, int startPanel, int endPanel,
        double doorFrameWidth, double fixedPanelsWidth, bool isErrorDialog)
    {
        ElevationId = elevationId;
        ElevationMark = elevationMark;
        StartPanel = startPanel;
        EndPanel = endPanel;
        DoorFrameWidth = doorFrameWidth;
        FixedPanelsWidth = fixedPanelsWidth;
        IsErrorDialog = isErrorDialog;
    }

    public string ElevationId { get; }

    public string ElevationMark { get; }

    public int StartPanel { get; }

    public int EndPanel { get; }

    /// <summary>The door frame width the entrance would need with the panels left fixed.</summary>
    public double DoorFrameWidth { get; }

    /// <summary>The width the fixed panels (and the verticals between them) take up.</summary>
    public double FixedPanelsWidth { get; }

    /// <summary>True when the conflict comes from the job's error list rather than an edit.</summary>
    public bool IsErrorDialog { get; }
}
