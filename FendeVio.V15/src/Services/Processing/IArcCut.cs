/*
 * Arc geometry that is set through center, radius and angles or filled from an AssemblyCut; chord
 * offset, height and width are get-only.
 */
using System.Runtime.InteropServices;

using FendeVio.Entities;

namespace FendeVio.Services.Processing
{
    [Guid("23F73D27-F662-4278-AFDB-7F9A8E0B1584")]
    [ComVisible(true)]
    public interface IArcCut
    {
        double Radius { get; set; }
        double CenterX { get; set; }
        double CenterY { get; set; }
        double EndAngle { get; set; }
        double StartAngle { get; set; }
        /// <summary>
        /// These three are get-only through this interface, so callers cannot assign them directly.
        /// </summary>
        double CenterToChordDeltaY { get; }
        double Height { get;  }
        double Width { get; }
        void SetFromCut(AssemblyCut cut);
    }
}
