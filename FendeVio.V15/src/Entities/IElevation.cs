/*
 * COM-visible contract for one elevation of a job. It holds the elevation's identity and sort
 * order, sizes, areas, perimeters and counts, and its framing system, labor, doors and door
 * frames. It also carries the generated cut, lite and misc part lists alongside the job cut and
 * assembly cut lists. The elevation links to its parent through both a Job reference and a JobId,
 * and carries LastModified and IsDirty values.
 */
using System;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    [Guid("EB1E2F97-2AB7-4487-953C-F5C6B7F9A8EC")]
    [ComVisible(true)]
    public interface IElevation
    {
        AssemblyCutList AssemblyCuts { get; set; }

        CutListItems GeneratedCutList { get; set; }

        LiteList GeneratedLites { get; set; }

        MiscPartList GeneratedMiscParts { get; set; }

        JobCutList JobCuts { get; set; }

        Job Job { get; set; }

        ElevationMetadata Metadata { get; set; }

        double ActualWidth { get; set; }

        string Code { get; set; }

        ElevationType Type { get; set; }

        ElevationCommandList Commands { get; set; }

        /// <summary>
        /// CutCount and NumberOfCuts, like JointCount and NumberOfJoints, are separate settable
        /// properties, so setting one does not set the other through this interface.
        /// </summary>
        int CutCount { get; set; }

        double DoorArea { get; set; }

        DoorFrameDictionary DoorFrames { get; set; }

        double DoorPerimeter { get; set; }

        DoorDictionary Doors { get; set; }

        string FinishColor { get; set; }

        int FinishColumn { get; set; }

        FramingSystem Frame { get; set; }

        double FrameArea { get; set; }

        int FrameId { get; set; }

        double FramePerimeter { get; set; }

        double GlassArea { get; set; }

        int GlassCount { get; set; }

        double GlassPerimeter { get; set; }

        int Id { get; set; }

        int JobId { get; set; }

        int JointCount { get; set; }

        FrameLabor Labor { get; set; }

        double LinealTotal { get; set; }

        /// <summary>
        /// Lites is the only list property here with no setter, so callers cannot replace the list
        /// through this interface.
        /// </summary>
        LiteList Lites { get; }

        string Name { get; set; }

        int NumberOfCuts { get; set; }

        int NumberOfJoints { get; set; }

        int NumberOfPanels { get; set; }

        double OriginalHeight { get; set; }

        double OriginalWidth { get; set; }

        int PairedDoorsCount { get; set; }

        int PairedNonTransomDoorsCount { get; set; }

        int Quantity { get; set; }

        int RowCount { get; set; }

        ElevationSettings Settings { get; set; }

        int SingleDoorCount { get; set; }

        int SingleNonTransomDoorCount { get; set; }

        int SortIndex { get; set; }

        SpliceCommandList Splices { get; set; }

        int UnitAccuracy { get; set; }

        DateTime LastModified { get; set; }

        bool IsDirty { get; set; }
    }
}
