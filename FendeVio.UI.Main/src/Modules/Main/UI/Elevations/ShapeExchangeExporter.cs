/*
 * Turns a job's elevations plus their generated metadata regions into a JSON-serializable openings
 * document. Export indexes metadata by elevation id, walks the job's elevations and hands each
 * matched pair to CreateOpening. That step regenerates the region, takes its bounding box as width
 * and height, normalizes the outline to a counterclockwise ring starting near the lower-left
 * corner and translated to the origin, classifies it as rectangle or polygon, and builds vertical
 * and horizontal grid offsets from the metadata members. ExportToJson serializes that result with
 * Newtonsoft.Json, and the static helpers share only GeometryTolerance.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Newtonsoft.Json;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Elevations
{
    /// <summary>
    /// Root of the exported document; the JsonProperty names fix the snake_case keys, and the
    /// defaults make unset strings and arrays serialize as empty rather than null.
    /// </summary>
    public class ShapeOpeningsData
    {
        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("job_info")]
        public JobInfo JobInfo { get; set; } = new();

        [JsonProperty("openings")]
        public ShapeOpening[] Openings { get; set; } = Array.Empty<ShapeOpening>();
    }

    /// <summary>
    /// Job header; CreateJobInfo always writes Location as an empty string.
    /// </summary>
    public class JobInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("location")]
        public string Location { get; set; } = string.Empty;

        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;
    }

    /// <summary>
    /// One exported elevation, with lengths in the unit named by LengthUnits and vertices measured
    /// from the lower-left corner of the region's bounding box.
    /// </summary>
    public class ShapeOpening
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("mark")]
        public string Mark { get; set; } = string.Empty;

        [JsonProperty("quantity")]
        public int Quantity { get; set; } = 1;

        [JsonProperty("length_units")]
        public string LengthUnits { get; set; } = string.Empty;

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }

        [JsonProperty("shape_type")]
        public string ShapeType { get; set; } = string.Empty;

        [JsonProperty("shape_vertices")]
        public ShapeVertex[] ShapeVertices { get; set; } = Array.Empty<ShapeVertex>();

        [JsonProperty("x_subdivisions")]
        public int XSubdivisions { get; set; }

        [JsonProperty("y_subdivisions")]
        public int YSubdivisions { get; set; }

        [JsonProperty("grids")]
        public ShapeGrid[] Grids { get; set; } = Array.Empty<ShapeGrid>();

        [JsonProperty("url")]
        public string Url { get; set; } = string.Empty;

        [JsonProperty("description")]
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// A family of grid lines along Direction, where Offsets run from 0 to the full width or height
    /// and include both edges; Labels has no default and stays null here.
    /// </summary>
    public class ShapeGrid
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("direction")]
        public ShapeVector Direction { get; set; } = new();

        [JsonProperty("offsets")]
        public double[] Offsets { get; set; } = Array.Empty<double>();

        [JsonProperty("labels")]
        public string[] Labels { get; set; }
    }

    public class ShapeVector
    {
        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }
    }

    /// <summary>
    /// Vertex in the opening's own frame, after subtracting the region's minimum X and Y.
    /// </summary>
    public class ShapeVertex
    {
        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }
    }

    /// <summary>
    /// Exporter specifically designed for Shape Exchange format.
    /// Converts FendeVio Job elevations with metadata to Shape Exchange (.shpx) format.
    /// </summary>
    public class ShapeExchangeExporter
    {
        /// <summary>
        /// Shape Exchange format version.
        /// </summary>
        public const string ShpxVersion = "1.1.0";

        /// <summary>
        /// Base URL for Shape Exchange app links.
        /// </summary>
        public const string ShapeExchangeAppBaseUrl = "https://app.shape.exchange";

        /// <summary>
        /// Absolute tolerance in model units, applied per axis: coordinates differing by 0.0005
        /// count as equal, by 0.002 they do not.
        /// </summary>
        private const double GeometryTolerance = 0.001;

        /// <summary>
        /// Exports job elevations with metadata to Shape Exchange format.
        /// </summary>
        /// <param name="job">The job containing elevations.</param>
        /// <param name="elevationMetadata">Collection of elevation metadata with generated regions.</param>
        /// <param name="isMetric">If true, exports dimensions in millimeters; otherwise inches.</param>
        /// <returns>Shape Exchange formatted data.</returns>
        public ShapeOpeningsData Export(Job job, IEnumerable<ElevationMetadata> elevationMetadata, bool isMetric = false)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (elevationMetadata == null)
            {
                throw new ArgumentNullException(nameof(elevationMetadata));
            }

            var openings = new List<ShapeOpening>();
            // Metadata without a region is dropped before indexing; two remaining entries with the
            // same ElevationId make ToDictionary throw.
            var metadataByElevationId = elevationMetadata
                .Where(m => m.ElevationRegion != null)
                .ToDictionary(m => m.ElevationId);

            // Openings come out in the job's elevation order, and elevations with no usable
            // metadata are left out.
            foreach (var elevation in job.Elevations)
            {
                if (!metadataByElevationId.TryGetValue(elevation.Id, out var metadata))
                {
                    continue;
                }

                var opening = CreateOpening(job, elevation, metadata, isMetric);

                openings.Add(opening);
            }

            return new ShapeOpeningsData
            {
                Version = ShpxVersion,
                JobInfo = CreateJobInfo(job),
                Openings = openings.ToArray()
            };
        }

        /// <summary>
        /// Exports job elevations to a JSON string.
        /// </summary>
        /// <param name="job">The job containing elevations.</param>
        /// <param name="elevationMetadata">Collection of elevation metadata with generated regions.</param>
        /// <param name="isMetric">If true, exports dimensions in millimeters; otherwise inches.</param>
        /// <param name="formatting">JSON formatting option.</param>
        /// <returns>JSON string in Shape Exchange format.</returns>
        public string ExportToJson(Job job, IEnumerable<ElevationMetadata> elevationMetadata, bool isMetric = false, Formatting formatting = Formatting.Indented)
        {
            var shpxData = Export(job, elevationMetadata, isMetric);
            return JsonConvert.SerializeObject(shpxData, formatting);
        }

        /// <summary>
        /// The job id is used both as the header id and inside the link, so a null id yields an
        /// empty path segment.
        /// </summary>
        private static JobInfo CreateJobInfo(Job job)
        {
            var jobId = job.Id;
            return new JobInfo
            {
                Id = jobId,
                Name = job.Name ?? string.Empty,
                Location = string.Empty,
                Url = $"{ShapeExchangeAppBaseUrl}/jobs/{jobId}/current/openings"
            };
        }

        private static ShapeOpening CreateOpening(Job job, Elevation elevation, ElevationMetadata metadata, bool isMetric)
        {
            var region = metadata.ElevationRegion;
            // Regen is called before Vertices and the extents are read, and it acts on the region
            // object owned by the metadata, not on a copy.
            region.Regen(0.01);
            var vertices = region.Vertices ?? Array.Empty<Point3D>();
            // Width and height come from the region's extents, not from the vertex list, and the
            // same minimums are used to translate the vertices.
            var minX = region.GetMinX();
            var minY = region.GetMinY();
            var maxX = region.GetMaxX();
            var maxY = region.GetMaxY();

            // e.g. extents X 10..46 and Y 5..65 give width 36 and height 60.
            var width = maxX - minX;
            var height = maxY - minY;
            var normalizedShapeVertices = NormalizeShapeVertices(vertices, minX, minY);
            // The check needs exactly four vertices, which works for closed outlines only because
            // ToVertexRing has already dropped the repeated closing point.
            var isRectangular = IsRectangular(normalizedShapeVertices
                .Select(v => new Point3D(v.X, v.Y, 0))
                .ToArray());
            var verticalOffsets = BuildVerticalOffsets(metadata, minX, width);
            var horizontalOffsets = BuildHorizontalOffsets(metadata, minY, height);
            var grids = new List<ShapeGrid>();

            // Each builder returns at least two offsets (the two edges), so both grids are
            // normally present.
            if (verticalOffsets.Length >= 2)
            {
                grids.Add(new ShapeGrid
                {
                    Name = "verticals",
                    Direction = new ShapeVector { X = 1, Y = 0 },
                    Offsets = verticalOffsets
                });
            }

            if (horizontalOffsets.Length >= 2)
            {
                grids.Add(new ShapeGrid
                {
                    Name = "horizontals",
                    Direction = new ShapeVector { X = 0, Y = 1 },
                    Offsets = horizontalOffsets
                });
            }

            var elevationId = elevation.Id;

            return new ShapeOpening
            {
                Id = elevationId,
                Mark = metadata.Code ?? elevation.Code,
                Quantity = elevation.Quantity,
                LengthUnits = isMetric ? "millimeters" : "inches",
                Width = width,
                Height = height,
                ShapeType = isRectangular ? "rectangle" : "polygon",
                ShapeVertices = normalizedShapeVertices,
                XSubdivisions = Math.Max(0, verticalOffsets.Length - 1),
                YSubdivisions = Math.Max(0, horizontalOffsets.Length - 1),
                Grids = grids.ToArray(),
                Url = $"{ShapeExchangeAppBaseUrl}/jobs/{job.Id}/current/openings/{elevationId}",
                Description = elevation.Name ?? string.Empty
            };
        }

        /// <summary>
        /// Drops Z, removes a closing duplicate, orients counterclockwise, rotates the start, then
        /// translates by the given minimums (the region's extents, not the ring's own).
        /// </summary>
        internal static ShapeVertex[] NormalizeShapeVertices(Point3D[] vertices, double minX, double minY)
        {
            if (vertices.Length == 0)
            {
                return Array.Empty<ShapeVertex>();
            }

            var ring = ToVertexRing(vertices);

            EnsureCounterClockwise(ring);
            // Orientation must be fixed before rotating, because reversing afterwards would move
            // the chosen start vertex. Example: clockwise (10,5),(10,15),(20,15),(20,5) has area
            // -100, reverses to (20,5),(20,15),(10,15),(10,5), rotates to start at (10,5), and
            // with minimums 10 and 5 becomes (0,0),(10,0),(10,10),(0,10).
            RotateToLowerLeftStart(ring);

            return ring
                .Select(v => new ShapeVertex
                {
                    X = v.X - minX,
                    Y = v.Y - minY
                })
                .ToArray();
        }

        /// <summary>
        /// Copies the points with Z set to 0, so the caller's array is left untouched.
        /// </summary>
        private static List<Point3D> ToVertexRing(Point3D[] vertices)
        {
            var ring = vertices
                .Select(v => new Point3D(v.X, v.Y, 0))
                .ToList();

            // Only one trailing point is removed, and only if it lies within tolerance of the
            // first on both axes.
            if (ring.Count > 1 && PointsAreSame(ring[0], ring[ring.Count - 1]))
            {
                ring.RemoveAt(ring.Count - 1);
            }

            return ring;
        }

        /// <summary>
        /// Rings with fewer than three points have no area and are left as they are; a zero-area
        /// ring is also not reversed.
        /// </summary>
        private static void EnsureCounterClockwise(List<Point3D> ring)
        {
            if (ring.Count < 3)
            {
                return;
            }

            // With Y pointing up, negative area means clockwise, and Reverse flips the list in
            // place.
            if (GetSignedArea(ring) < 0)
            {
                ring.Reverse();
            }
        }

        /// <summary>
        /// Shoelace formula: the sum of cross products of consecutive points, wrapping from last to
        /// first, halved. Example: (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0 = 2, giving area 1.
        /// </summary>
        private static double GetSignedArea(List<Point3D> ring)
        {
            double area = 0;

            for (var i = 0; i < ring.Count; i++)
            {
                var a = ring[i];
                var b = ring[(i + 1) % ring.Count];

                area += a.X * b.Y - b.X * a.Y;
            }

            return area / 2.0;
        }

        /// <summary>
        /// Rotates in place so the vertex nearest the ring's bounding-box corner (min X, min Y)
        /// comes first, keeping the cyclic order and orientation.
        /// </summary>
        private static void RotateToLowerLeftStart(List<Point3D> ring)
        {
            if (ring.Count == 0)
            {
                return;
            }

            // For non-rectangular outlines this corner need not be a vertex, so the nearest vertex
            // is chosen by squared distance.
            var minX = ring.Min(v => v.X);
            var minY = ring.Min(v => v.Y);

            var startIndex = 0;
            var bestDistance = double.MaxValue;

            for (var i = 0; i < ring.Count; i++)
            {
                var dx = ring[i].X - minX;
                var dy = ring[i].Y - minY;
                var distanceSquared = dx * dx + dy * dy;

                // Strict comparison keeps the earliest index on ties.
                if (distanceSquared < bestDistance)
                {
                    bestDistance = distanceSquared;
                    startIndex = i;
                }
            }

            if (startIndex == 0)
            {
                return;
            }

            var rotated = new List<Point3D>(ring.Count);

            for (var i = 0; i < ring.Count; i++)
            {
                rotated.Add(ring[(startIndex + i) % ring.Count]);
            }

            // The same list instance is refilled, because the caller keeps using it.
            ring.Clear();
            ring.AddRange(rotated);
        }

        /// <summary>
        /// Compares each axis separately instead of Euclidean distance.
        /// </summary>
        private static bool PointsAreSame(Point3D a, Point3D b)
        {
            return Math.Abs(a.X - b.X) <= GeometryTolerance && Math.Abs(a.Y - b.Y) <= GeometryTolerance;
        }

        /// <summary>
        /// True only for axis-aligned rectangles: exactly four vertices, and each bounding-box
        /// corner matched by some vertex within tolerance; a rotated square returns false.
        /// </summary>
        internal static bool IsRectangular(Point3D[] vertices)
        {
            if (vertices.Length != 4)
            {
                return false;
            }

            var minX = vertices.Min(v => v.X);
            var maxX = vertices.Max(v => v.X);
            var minY = vertices.Min(v => v.Y);
            var maxY = vertices.Max(v => v.Y);

            // Local function captures vertices, so each corner check scans all four points.
            bool HasCorner(double x, double y) =>
                vertices.Any(v => AreNearlyEqual(v.X, x) && AreNearlyEqual(v.Y, y));

            return HasCorner(minX, minY) && HasCorner(maxX, minY)
                && HasCorner(maxX, maxY) && HasCorner(minX, maxY);
        }

        /// <summary>
        /// Excluded and alternated verticals are ignored and the rest are sorted by X. The first
        /// and last are replaced by the edges 0 and width, and each inner one is placed at X plus
        /// half its Profile, measured from minX.
        /// </summary>
        private static double[] BuildVerticalOffsets(ElevationMetadata metadata, double minX, double width)
        {
            var verticals = metadata.Verticals
                .Where(v => !v.IsExcluded && !v.IsAlternated)
                .OrderBy(v => v.X)
                .ToList();

            if (verticals.Count == 0)
            {
                return new[] { 0d, width };
            }

            // A single vertical cannot form an inner line, so the result is the same as with none.
            if (verticals.Count == 1)
            {
                return new[] { 0d, width };
            }

            var offsets = new double[verticals.Count];
            offsets[0] = 0;
            offsets[offsets.Length - 1] = width;

            // Example: X values 10, 28, 44 with Profile 2, minX 10 and width 36 give [0, 19, 36].
            for (var i = 1; i < verticals.Count - 1; i++)
            {
                offsets[i] = verticals[i].X + verticals[i].Profile / 2.0 - minX;
            }

            return offsets;
        }

        /// <summary>
        /// Same scheme as the verticals, applied to Y with the horizontal representatives; the
        /// order comes from GetHorizontalRepresentatives.
        /// </summary>
        private static double[] BuildHorizontalOffsets(ElevationMetadata metadata, double minY, double height)
        {
            var horizontals = GetHorizontalRepresentatives(metadata);

            if (horizontals.Count == 0)
            {
                return new[] { 0d, height };
            }

            if (horizontals.Count == 1)
            {
                return new[] { 0d, height };
            }

            var offsets = new double[horizontals.Count];
            offsets[0] = 0;
            offsets[offsets.Length - 1] = height;

            for (var i = 1; i < horizontals.Count - 1; i++)
            {
                offsets[i] = horizontals[i].Y + horizontals[i].Profile / 2.0 - minY;
            }

            return offsets;
        }

        /// <summary>
        /// Chooses one horizontal per row, or per group when no rows exist, ordered upward.
        /// </summary>
        private static List<MetaHorizontal> GetHorizontalRepresentatives(ElevationMetadata metadata)
        {
            if (metadata.HorizontalRows.Count > 0)
            {
                // Per row, ordered by MaxY, the lowest-Y member is taken first and dropped
                // afterwards if its Assembly.Profile is not positive, so that row contributes
                // nothing even if other members qualify.
                return metadata.HorizontalRows
                    .Where(r => r.Horizontals.Count > 0)
                    .OrderBy(r => r.MaxY)
                    .Select(r => r.Horizontals.OrderBy(h => h.Y).First())
                    .Where(h => h.Assembly.Profile > 0)
                    .ToList();
            }

            // Without rows, panel horizontals with positive Assembly.Profile are sorted by Y and
            // the lowest member of each HorizontalGroupId is kept.
            var seenGroups = new HashSet<string>();
            var representatives = new List<MetaHorizontal>();

            foreach (var h in metadata.Panels
                .SelectMany(p => p.Horizontals)
                .Where(h => h.Assembly.Profile > 0)
                .OrderBy(h => h.Y))
            {
                var key = h.HorizontalGroupId;
                // Add returns false for a group already seen; null or empty group ids are never
                // deduplicated, so each such member is kept.
                if (string.IsNullOrEmpty(key) || seenGroups.Add(key))
                {
                    representatives.Add(h);
                }
            }

            return representatives;
        }

        /// <summary>
        /// Absolute, not relative, tolerance: 100.0005 and 100 are equal, and so are 0.0005 and 0.
        /// </summary>
        internal static bool AreNearlyEqual(double a, double b)
        {
            return Math.Abs(a - b) <= GeometryTolerance;
        }
    }
}
