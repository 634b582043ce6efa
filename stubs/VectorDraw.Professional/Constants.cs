// Stand-in for VectorDraw Professional: only the members this tree calls (callers spell some
// members more than one way; each spelling is a member of the same value).
namespace VectorDraw.Professional.Constants
{
    public enum VdConstHorJust
    {
        VdTextHorLeft = 0,
        vdTextHorLeft = 0,
        VdTextLeft = 0,
        HorLeft = 0,
        vdhjLeft = 0,
        VdTextHorCenter = 1,
        vdhjCenter = 1,
        VdTextHorRight = 2,
        VdTextHorMid = 4,
        vdTextHorMid = 4
    }

    public enum VdConstVerJust
    {
        VdTextVerBaseLine = 0,
        vdvjBaseLine = 0,
        VdTextVerBottom = 1,
        VdTextVerMid = 2,
        vdvjCenter = 2,
        VdTextVerTop = 3,
        VdTextTop = 3,
        VerTop = 3
    }

    public enum VdConstDimTextVerJust { vdDimTextVerJustCenter = 0, vdDimTextVerJustAbove = 1 }

    public enum VdConstDimType { vdDimTypeAligned = 0, vdDimTypeRotated = 1 }

    public enum VdConstDimTextMovement { vdDimtmMoveDim = 0, vdDimtmAddLeader = 1, vdDimtmUpDim = 2 }

    public enum VdConstFill { vdFillModeOutlines = 0, vdFillModeSolid = 1, vdFillModeHatchDiagCross = 2 }

    public enum VdConstSpaceMode { ModelSpace = 0, PaperSpace = 1 }

    /// <summary>Standard colour indexes.</summary>
    public enum VdConstColor { vdwRed = 1, vdwYellow = 2, vdwGreen = 3, vdwCyan = 4, vdwBlue = 5, vdwMagenta = 6, vdwWhite = 7 }

    [System.Flags]
    public enum OsnapMode
    {
        osNone = 0, osEnd = 1, osMiddle = 2, osCen = 4, osNode = 8, osQuad = 16, osInt = 32, osIns = 64,
        osPer = 128, osTan = 256, osNear = 512, osApparentInt = 1024, osParallel = 2048, osGeometric = 4096
    }
}
