/*
 * Describes one glass lite cut for an elevation: its dimension, product, position in the panel
 * grid and, for special shapes, its outline. MongoDB attributes store the identifiers as ObjectIds
 * and the state as a string, and they leave out default-valued positions. Runtime-only data such
 * as ElevationCode, PanelNumbers and the resolved Product is kept out of both BSON and JSON. Key
 * identifies a lite by its grid position unless the lite is Preserved. LeftLength and RightLength
 * take side lengths from a rake dimension, a polyline outline or the plain height.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using FendeVio.Models;
using System.Runtime.CompilerServices;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Newtonsoft.Json.Serialization;
using System.Windows.Controls;


namespace FendeVio.Models
{
    public class GlassCut : MongoModel
    {
        public GlassCut(string id, string elevationCode, 
            string elevationId, 
            string location,
            string productId,
            GlassCutDimension glassCutDimension)
        {
            this.Id = id;
            this.ElevationCode = elevationCode;
            this.ElevationId = elevationId;
            this.Location = location;
            this.ProductId = productId;
            this.GlassCutDimension = glassCutDimension;
        }

        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public string ElevationCode { get; set; }

        [BsonIgnoreIfDefault]
        public string Location { get; set; }

        public GlassCutDimension GlassCutDimension { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string ElevationId { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public List<int> PanelNumbers { get; set; }

        /// <summary>
        /// Zero values of this and the following position properties are left out of the stored
        /// document.
        /// </summary>
        [BsonIgnoreIfDefault]
        public double Y { get; set; }

        [BsonIgnoreIfDefault]
        public double X { get; set; }

        [BsonIgnoreIfDefault]
        public int RowIndex { get; set; }

        [BsonIgnoreIfDefault]
        public int PanelIndex { get; set; }

        [BsonIgnoreIfDefault]
        public int? DoorLeafLiteIndex { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string ProductId { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public GlassProduct Product { get; set; }

        public int Quantity { get; set; }

        [BsonIgnore]
        [JsonIgnore]
        public string Key
        {
            get
            {
                // Preserved lites are keyed by Id and all others by position. For example,
                // ElevationId "e1", PanelIndex 2 and RowIndex 0 give "e1:2:0", and door lite 1
                // makes it "e1:2:0.1".
                return State == GlassCutState.Preserved
                    ? Id
                    : $"{ElevationId}:{PanelIndex}:{RowIndex}{(DoorLeafLiteIndex.HasValue ? "." + DoorLeafLiteIndex : "")}";
            }
        }

        [BsonRepresentation(BsonType.String)]
        public GlassCutState State { get; set; }

        public GlassCut DeepCopy()
        {
            // MemberwiseClone copies fields shallowly. The dimension and product are duplicated
            // next, while PanelNumbers and Contour stay shared with the original.
            var copy = (GlassCut)MemberwiseClone();
            copy.GlassCutDimension = GlassCutDimension.DeepCopy();
            copy.Product = Product?.DeepCopy();
            return copy;
        }

        /// <summary>A lite of a door leaf (it has a door lite index).</summary>
        [BsonIgnore]
        [JsonIgnore]
        public bool IsDoorGlass => DoorLeafLiteIndex.HasValue;

        /// <summary>
        /// The length of the lite's left and right sides: a rake's left and right heights, a
        /// four-sided special shape's leftmost and rightmost edges, else the height.
        /// </summary>
        [BsonIgnore]
        [JsonIgnore]
        public double LeftLength => SideLength(left: true);

        [BsonIgnore]
        [JsonIgnore]
        public double RightLength => SideLength(left: false);

        private double SideLength(bool left)
        {
            // Rakes use their two heights directly.
            if (GlassCutDimension is RakeDimension rake)
                return left ? rake.Height : rake.RightHeight;
            // Only a contour made of exactly one LinearPath with at least four vertices is
            // measured edge by edge.
            if (IsSpecialShape && Contour?.CurveList.Count == 1 && Contour.CurveList[0] is LinearPath path && path.Vertices.Length >= 4)
            {
                // A last vertex within 1e-9 of the first closes the outline and is dropped as an
                // edge start; otherwise the final edge wraps back to the first vertex. For
                // example, (0,0),(10,0),(10,5),(0,5),(0,0) yields four edges.
                var v = path.Vertices;
                // The closed outline's edges; the side is the edge whose middle lies furthest left (right).
                var edges = Enumerable.Range(0, v.Length - (v[0].DistanceTo(v[v.Length - 1]) < 1e-9 ? 1 : 0))
                    .Select(i => (a: v[i], b: v[(i + 1) % v.Length])).ToList();
                // The sum of an edge's end X values is twice its middle X. In the example the sums
                // are 10, 20, 10 and 0, so the left side is (0,5)-(0,0) and the right side is
                // (10,0)-(10,5), both of length 5; on a tie the earlier edge wins.
                var side = left
                    ? edges.OrderBy(e => e.a.X + e.b.X).First()
                    : edges.OrderByDescending(e => e.a.X + e.b.X).First();
                return side.a.DistanceTo(side.b);
            }
            // Any other shape uses the height, or 0 when there is no dimension.
            return GlassCutDimension?.Height ?? 0;
        }

        public bool IsSpecialShape { get; set; }
        public double GlassShapeArea { get; set; } = 0.0;
        public CompositeCurve Contour { get; set; } = null;
    }
}
