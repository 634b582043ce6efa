/*
 * Holds a cut's width and height. DeepCopy's member-wise clone keeps the runtime type, so a
 * GableDimension copy also carries its center heights.
 */
using System;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    public class GlassCutDimension
    {
        public Double Width { get; set; }
        public Double Height { get; set; }

        public GlassCutDimension DeepCopy()
        {
            return (GlassCutDimension) this.MemberwiseClone();    
        }

    }
}
