using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Models;

namespace FendeVio.Core.Metadata
{
    /// <summary>
    /// The geometry of one elevation as the metadata passes build it: the panels and verticals of
    /// its columns, the horizontals in rows, the receptors, entrances, lites, rakes, operable
    /// windows and caulk, with the regions they occupy and the errors found on the way.
    /// Coordinates are inches from the bottom left of the rough opening.
    /// </summary>
    public class ElevationMetadata
    {
        public string ElevationId { get; set; }
        public string Code { get; set; }
        public string FramingSystemColor { get; set; }

        /// <summary>Null for a punch opening, which has no storefront system.</summary>
        public FramingSystem FramingSystem { get; set; }
        public bool IsPunchOpening { get; set; }

        public double RoughOpeningWidth { get; set; }
        public double RoughOpeningHeight { get; set; }

        /// <summary>
        /// The width the verticals actually take up, caulk included; it differs from the rough
        /// opening width when fixed-width panels do not add up to it.
        /// </summary>
        public double ActualRoughOpeningWidth { get; set; }
        public double ActualRoughOpeningHeight { get; set; }

        /// <summary>The frame size: the rough opening less the caulk joints.</summary>
        public double FrameWidth { get; set; }
        public double FrameHeight { get; set; }

        /// <summary>Caulk joint widths around the frame.</summary>
        public QuartetValue<double> CaulkJoints { get; set; } = new QuartetValue<double>();

        public List<MetaPanel> Panels { get; set; } = new List<MetaPanel>();
        public List<MetaVertical> Verticals { get; set; } = new List<MetaVertical>();
        public List<MetaHorizontalRow> HorizontalRows { get; set; } = new List<MetaHorizontalRow>();
        public List<MetaLite> Lites { get; set; } = new List<MetaLite>();
        public List<MetaGlazing> Adaptors { get; set; } = new List<MetaGlazing>();
        public List<MetaEntrance> Entrances { get; set; } = new List<MetaEntrance>();
        public List<MetaRake> Rakes { get; set; } = new List<MetaRake>();
        public List<MetaOperableWindow> OperableWindows { get; set; } = new List<MetaOperableWindow>();
        public List<HorizontalNortetro.SpliceCommandMarkers> SpliceMarkers { get; set; } = new List<HorizontalNortetro.SpliceCommandMarkers>();

        public MetaReceptor SillReceptor { get; set; }
        public MetaReceptor HeadReceptor { get; set; }

        /// <summary>The outline of the whole elevation, rakes cut away.</summary>
        public Region ElevationRegion { get; set; }
        /// <summary>The elevation region less the caulk joints around it.</summary>
        public Region ElevationMinusCaulkRegion { get; set; }
        public List<Region> CaulkRegions { get; set; } = new List<Region>();

        public double ElevationRegionArea { get; set; }
        public double ElevationMinusCaulkRegionPerimeter { get; set; }
        /// <summary>Glass perimeter in whole feet.</summary>
        public double ElevationGlassPerimeter { get; set; }

        /// <summary>Member-to-member joints (two for each horizontal group and each back-member run).</summary>
        public int Joints { get; set; }
        public int JointCount => Joints;
        public int ReceptorJointCount => (SillReceptor?.Runs.Count ?? 0) * 2 + (HeadReceptor?.Runs.Count ?? 0) * 2;
        public int EdgeJointCount => Verticals.Count(v => v.VerticalNumber == 0 || v.VerticalNumber == Verticals.Count - 1) * 2;
        public int BridgeCount => Panels.Sum(p => p.Horizontals?.Count(h => h.IsBridge) ?? 0);

        /// <summary>Errors found while the metadata was made; the engine hands them to the error list.</summary>
        public List<MetadataError> Errors { get; } = new List<MetadataError>();

        /// <summary>Developer markers: areas and points where a pass went wrong.</summary>
        public List<Region> ErrorRegion { get; set; } = new List<Region>();
        public List<Circle> ErrorCircles { get; set; } = new List<Circle>();

        public void AddElevationError(string elevationId, string code, ErrorSeverity severity, params object[] data)
        {
            Errors.Add(new MetadataError(code, severity, data));
        }

        public void AddElevationErrorWithExtraDistinction(string elevationId, string code, ErrorSeverity severity, string distinction, params object[] data)
        {
            Errors.Add(new MetadataError(code, severity, distinction, data));
        }

        /// <summary>
        /// Whether an error with this code (and, when given, this distinction) was already added.
        /// </summary>
        public bool ElevationAlreadyContainsThisError(string elevationId, string code, string distinction = null)
        {
            return Errors.Any(e => e.Code == code && (distinction == null || e.Distinction == distinction));
        }
    }

    /// <summary>
    /// A column of the elevation: what panels and verticals share. X is the left edge, TopY the
    /// top of the column below any bulkhead.
    /// </summary>
    public abstract class MetaColumn
    {
        public double X { get; set; }
        public double TopY { get; set; }
        public double BulkheadHeight { get; set; }
        public MetaEntrance Entrance { get; set; }
        public bool IsPartOfEntrance => Entrance != null;
        public bool IsRaked { get; set; }

        /// <summary>Whether this column is the first (left-most) of its entrance.</summary>
        public abstract bool IsFirstInEntrance { get; }
    }

    public class MetadataException : Exception
    {
        public MetadataException(string message) : base(message)
        {
        }
    }

    /// <summary>Which way a triangular horizontal fragment (under a rake) points.</summary>
    public enum TrianglePointDirection
    {
        NotATriangle,
        Top,
        Bottom
    }

    public enum ReceptorType
    {
        SillReceptor,
        HeadReceptor
    }

    /// <summary>Which side of the frame a caulk joint runs along.</summary>
    public enum CaulkJointLocation
    {
        Top,
        Bottom,
        Left,
        Right
    }
}
