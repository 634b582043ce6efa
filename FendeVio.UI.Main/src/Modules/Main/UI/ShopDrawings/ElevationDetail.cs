/*
 * Carries a detail's elevation id, framing system id, resource path, callout label and CAD file,
 * all assigned by the constructor, plus an optional Block and two bounding-box corners that stay
 * null until something sets them.
 */
using devDept.Geometry;
using devDept.Eyeshot;
using Newtonsoft.Json;
using FendeVio.Models;
using Block = devDept.Eyeshot.Block;
using Point3D = devDept.Geometry.Point3D;

namespace FendeVio.Modules.Main.UI.ShopDrawings
{
    public class ElevationDetail
    {
        public ElevationDetail(string elevationId, string framingSystemId, FendeVioResourceName detailFilePath, string calloutLabel, CadFile cadFile)
        {
            ElevationId = elevationId;
            FramingSystemId = framingSystemId;
            DetailFilePath = detailFilePath;
            CalloutLabel = calloutLabel;
            CadFile = cadFile;
        }

        public string ElevationId { get; set; }
        public string FramingSystemId { get; set; }
        public FendeVioResourceName DetailFilePath { get; set; }
        public string CalloutLabel { get; set; }
        public CadFile CadFile { get; set; }
        public Block? Block { get; set; }

        /// <summary>
        /// BoxMin and BoxMax are nullable Point3D values, so callers must check them before use.
        /// </summary>
        public Point3D? BoxMin { get; set; }

        public Point3D? BoxMax { get; set; }
    }

}
