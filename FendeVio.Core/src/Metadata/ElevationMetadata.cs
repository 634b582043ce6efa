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
        public List<HorizontalGenerator.SpliceCommandMarkers> SpliceMarkers { get; set; } = new List<HorizontalGenerator.SpliceCommandMarkers>();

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

        /// <summary>The labor joint count (two for each horizontal group and each back-member run).</summary>
        public int JointCount { get; set; }
        /// <summary>The joints of the framed elevation, with their configurations (JointGenerator).</summary>
        public List<MetaJoint> Joints { get; set; } = new List<MetaJoint>();
        /// <summary>Pairs of joints bridged across the member they meet.</summary>
        public List<MetaBridge> Bridges { get; set; } = new List<MetaBridge>();
        /// <summary>Vertical ends standing on or running up to a receptor.</summary>
        public int ReceptorJointCount => Joints.Count(j => j.JointType == JointType.Receptor);
        /// <summary>Member ends at the opening's edges.</summary>
        public int EdgeJointCount => Joints.Count(j => j.JointType == JointType.Edge);
        public int BridgeCount => Bridges.Count;

        /// <summary>The job's glass products the lites may use.</summary>
        public List<GlassProduct> JobGlass { get; set; } = new List<GlassProduct>();

        /// <summary>Errors found while the metadata was made; the engine hands them to the error list.</summary>
        public List<MetadataError> Errors { get; } = new List<MetadataError>();

        /// <summary>Commands of the elevation that could not be placed on the drawing.</summary>
        public List<FendeVio.Models.Commands.ElevationCommand> InvalidCommands { get; } = new List<FendeVio.Models.Commands.ElevationCommand>();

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

        public ElevationMetadata()
        {
        }

        /// <summary>A shallow copy of <paramref name="source"/>: the same values, lists and errors.</summary>
        public ElevationMetadata(ElevationMetadata source)
        {
            foreach (var property in typeof(ElevationMetadata).GetProperties())
            {
                if (property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(this, property.GetValue(source));
            }
            Errors.AddRange(source.Errors);
            InvalidCommands.AddRange(source.InvalidCommands);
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

        /// <summary>Whether a rake ends at this column.</summary>
        public bool IsRakeEnd { get; set; }

        /// <summary>Whether this column is part of an entrance only because the entrance reaches into it.</summary>
        public bool IsExtendingEntrance { get; set; }

        /// <summary>Caulk joint widths below and above the column.</summary>
        public double BottomCaulkJoint { get; set; }
        public double TopCaulkJoint { get; set; }

        /// <summary>The right edge: a panel's X plus its width, a vertical's X plus its profile.</summary>
        public double MaxX => this switch
        {
            MetaPanel panel => panel.X + panel.Width,
            MetaVertical vertical => vertical.X + vertical.Profile,
            _ => X
        };

        /// <summary>Indexes of the rake commands whose regions cross this panel.</summary>
        public List<int> RakeCommandIndexes { get; set; } = new List<int>();

        /// <summary>Whether a panel height command sets this panel's top.</summary>
        public bool PanelHasHeightCommand { get; set; }

        /// <summary>The vertical's assembly name and id (null for a panel).</summary>
        public string AssemblyName => (this as MetaVertical)?.Assembly?.Name;
        public string AssemblyId => (this as MetaVertical)?.Assembly?.Id;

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
