/*
 * Adds a center height, and its original value, to a cut's width and height.
 */
using System;

namespace FendeVio.Models
{
    public class GableDimension: GlassCutDimension
    {
        public Double CenterHeight { get; set; }
        public double OriginalCenterHeight { get; set; }
    }
}
