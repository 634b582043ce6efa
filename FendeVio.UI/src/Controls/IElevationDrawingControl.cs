/*
 * Defines the COM dual interface of an elevation drawing control. Besides the common display
 * properties, it holds the Elevation and DrawingSettings it draws and gives read-only access to
 * the VectorDraw document. It also looks up a behavior object by string key and updates layer
 * visibility from three integer lists.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using VectorDraw.Professional.vdObjects;
using FendeVio.Entities;

namespace FendeVio.UI.Controls
{
    [Guid("1E6CEA47-DC5F-4DA2-A798-074F7E77FA92")]
    public interface IElevationDrawingControl
    {
        [DispId(1)]
        bool Visible { get; set; }

        [DispId(2)]
        bool Enabled { get; set; }

        [DispId(3)]
        int ForegroundColor { get; set; }

        [DispId(4)]
        int BackgroundColor { get; set; }

        [DispId(5)]
        Image BackgroundImage { get; set; }

        [DispId(6)]
        void Refresh();

        [DispId(7)]
        Elevation Elevation { get; set; }

        /// <summary>
        /// global:: makes the compiler look up DrawingSettings in the global namespace rather than
        /// in any FendeVio namespace.
        /// </summary>
        [DispId(8)]
        global::DrawingSettings DrawingSettings { get; set; }

        [DispId(9)]
        vdDocument Document { get; }

        [DispId(10)]
        object GetBehavior(string behaviorKey);

        [DispId(11)]
        void UpdateLayerVisibilities(IntList UserRequestLayers, IntList AllowedLayers, IntList ForcedOnLayers);
    }
}
