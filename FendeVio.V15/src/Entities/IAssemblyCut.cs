/*
 * COM-visible contract for one assembly cut. It covers the cut's job, elevation, panel and row,
 * its label, material and part type, position and lengths, the miter at each of four corners,
 * slope and profile, and the alternate flag with horizontal-type and visibility codes.
 */
using System.Runtime.InteropServices;

namespace FendeVio.Entities
{
    [Guid("98B0E218-340C-421F-8408-9C5B90A9B06F")]
    [ComVisible(true)]
    public interface IAssemblyCut
    {
        /// <summary>
        /// Bottom is the only read-only member of this interface.
        /// </summary>
        double Bottom { get; }

        int ElevationId { get; set; }

        short HorizontalType { get; set; }

        bool IsAlternate { get; set; }

        int JobId { get; set; }

        string Label { get; set; }

        double LeftX { get; set; }

        double LengthX { get; set; }

        double LengthY { get; set; }

        string Material { get; set; }

        double MiterBottomLeft { get; set; }

        double MiterBottomRight { get; set; }

        double MiterTopLeft { get; set; }

        double MiterTopRight { get; set; }

        int PanelNumber { get; set; }

        string PartType { get; set; }

        double Profile { get; set; }

        int RowNumber { get; set; }

        double Slope { get; set; }

        double TopLeftY { get; set; }

        short Visibility { get; set; }
    }
}
