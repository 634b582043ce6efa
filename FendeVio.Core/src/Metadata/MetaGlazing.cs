/*
 * Holds one glazed edge of a lite: the daylight segment DloP1 to DloP2, its unit direction, label
 * direction and glazing option. It also holds adaptor endpoints made by extending that segment.
 */
using System.Collections.Generic;
using devDept.Geometry;
using FendeVio.Models;

namespace FendeVio.Core.Metadata
{
    public class MetaGlazing
    {
        public MetaGlazing(MetaLite lite, Point3D p1, Point3D p2, string labelDirection)
        {
            Lite = lite;
            this.DloP1 = p1;
            this.DloP2 = p2;

            // Direction is the unit vector from p1 to p2.
            var v = (p2 - p1).AsVector;
            v.Normalize();
            this.Direction = v;

            this.LabelDirection = labelDirection;
        }

        public double AdaptorLength { get; set; }
        public IEnumerable<Point3D> Vertices { get; set; }
        public MetaLite Lite { get; set; }
        public Point3D DloP1 { get; set; }
        public Point3D DloP2 { get; set; }
        public Point3D AdapterP1 { get; set; }
        public Point3D AdapterP2 { get; set; }

        public Vector3D Direction { get; internal set; }

        public string LabelDirection { get; private set; }
        public GlazingOption GlazingOption { get; set; }

        /// <summary>
        /// These flags are false when GlazingOption is null, and true if either side's part is set.
        /// </summary>
        public bool HasAdaptor => GlazingOption?.InteriorAdaptor != null || GlazingOption?.ExteriorAdaptor != null;

        public bool HasGasket => GlazingOption?.InteriorGasket != null || GlazingOption?.ExteriorGasket != null;

        public bool HasSettingBlock => GlazingOption?.SettingBlock != null;

        /// <summary>
        /// Fills the AdapterP1, AdapterP2 
        /// </summary>
        public void SetAdapterAddToDaylight(double ATD)
        {
            //Dl Also known as DloP1, DloP2

            double offset = ATD / 2d;

            //adjust adapter a little
            var mutator = (this.Direction.Clone() as Vector3D);
            // Reversing a clone keeps Direction itself unchanged.
            mutator.Reverse();

            // Each end moves outward by half of ATD, so the segment grows by ATD. For example,
            // (0,0) to (100,0) with ATD 10 becomes (-5,0) to (105,0).
            this.AdapterP1 = this.DloP1 + (offset * mutator);
            this.AdapterP2 = this.DloP2 + (offset * this.Direction);
        }
    }
}
