/*
 * Event payloads that publish the new text origin or leader path to subscribers. A null value
 * means the point or path was cleared by Escape.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Annotations
{
    public class OriginPointEventArgs : EventArgs
    {
        public OriginPointEventArgs(Point3D? originPoint)
        {
            OriginPoint = originPoint;
        }
        public Point3D? OriginPoint { get; }
    }

    public class LeaderLinearPathEventArgs : EventArgs
    {
        public LeaderLinearPathEventArgs(LinearPath? linearPath)
        {
            LinearPath = linearPath;
        }
        public LinearPath? LinearPath { get; }
    }
}
