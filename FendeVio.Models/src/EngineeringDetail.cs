/*
 * Describes an engineering detail by its resource name, region metadata, timestamps and an
 * optional fabrication transform, and can copy itself.
 */
using FendeVio.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Models
{
    public class EngineeringDetail
    {
        public FendeVioResourceName ResourceName { get; set; }
        public List<RegionMetadata>? Regions { get; set; }
        public DateTime? Added { get; set; }
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// When the value is null it is left out of the stored document.
        /// </summary>
        [MongoDB.Bson.Serialization.Attributes.BsonIgnoreIfDefault]
        public double[]? FabricationTransform { get; set; }

        /// <summary>
        /// Each region in the copy is a new RegionMetadata with only Area and the two bounding-box
        /// sizes set. The transform array is cloned, so editing the copy's array leaves the
        /// original unchanged.
        /// </summary>
        public EngineeringDetail DeepCopy()
        {
            var copy = new EngineeringDetail
            {
                ResourceName = ResourceName,
                Regions = Regions?.Select(r => new RegionMetadata
                {
                    Area = r.Area,
                    BoundingBoxWidth = r.BoundingBoxWidth,
                    BoundingBoxHeight = r.BoundingBoxHeight,
                }).ToList(),
                Added = Added,
                LastModified = LastModified,
                FabricationTransform = FabricationTransform != null ? (double[])FabricationTransform.Clone() : null,
            };
            return copy;
        }
    }
}
