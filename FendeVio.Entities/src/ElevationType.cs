using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Entities.Cloning;
using FendeVio.Entities.Lists;

namespace FendeVio.Entities
{
    /// <summary>
    /// What type is the elevation
    /// </summary>
    public enum ElevationType
    {
        /// <summary>
        /// Standard Elevation with commands
        /// </summary>
        Standard = 0,
        /// <summary>
        /// CutListOnly Elevation with only dimensions
        /// </summary>
        CutListOnly = 1,
        /// <summary>
        /// Elevation drawn in CAD
        /// </summary>
        Cad = 3,
        /// <summary>
        /// Elevation that is not of the standard commands
        /// </summary>
        NonStandard = 4,
        // Members the v15 dialogs (FendeVio.Controls) use.
        Unknown = 5,
        CutList = 6,
        SingleDoor = 9,
        AddAndUpgrade = 10
    }

    /// <summary>
    /// COM-visible; the Guid identifies this interface to desktop clients and must stay fixed once
    /// they are registered against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("0514CA43-A6B2-472C-B995-D7F144B5DF22")]
    public interface IElevationModel
    {
        /// <summary>
        /// Actual width of the elevation (not rounded), same as eleWidthActual field in Elevations table
        /// </summary>
        double ActualWidth { get; set; }
        /// <summary>
        /// Elevation Code (DF0001, etc) which is used for printing and such
        /// </summary>
        /// <returns>The code.</returns>
        string Code { get; set; }

        /// <summary>
        /// Type of the elevation
        /// </summary>
        ElevationType Type { get; set; }


        /// <summary>
        /// The commands of this elevation
        /// </summary>
        ElevationCommandList Commands { get; set; }

        /// <summary>
        /// Pieces to cut
        /// </summary>
        int CutCount { get; set; }

        /// <summary>
        /// door area
        /// </summary>
        double DoorArea { get; set; }

        /// <summary>
        /// For multiple doors choice customization 
        /// </summary>
        DoorFrameDictionary DoorFrames { get; set; }
        /// <summary>
        /// door perimeter
        /// </summary>
        double DoorPerimeter { get; set; }

        /// <summary>
        /// Doors for the current model indexed by top panel index.
        /// Usually there are no doors, but if there could be multiple door options.
        /// In which case the index key is 1-5 depending on tehe panel in which door would be positioned
        /// </summary>
        DoorDictionary Doors { get; set; }
        /// <summary>
        /// Finish Color of the System
        /// </summary>
        /// <returns>The color.</returns>
        string FinishColor { get; set; }
        /// <summary>
        /// Finish Color of the System
        /// </summary>
        /// <returns>The color.</returns>
        int FinishColumn { get; set; }
        /// <summary>
        /// Framing system
        /// </summary>
        /// <returns>The frame.</returns>
        FramingSystem Frame { get; set; }
        /// <summary>
        /// frame area
        /// </summary>
        double FrameArea { get; set; }
        /// <summary>
        /// The ID of the frame
        /// </summary>
        int FrameId { get; set; }
        /// <summary>
        /// frame perimeter
        /// </summary>
        double FramePerimeter { get; set; }
        /// <summary>
        /// glass area
        /// </summary>
        double GlassArea { get; set; }
        /// <summary>
        /// number of lites
        /// </summary>
        int GlassCount { get; set; }
        /// <summary>
        /// glass perimeter
        /// </summary>
        double GlassPerimeter { get; set; }

        /// <summary>
        /// Elevation ID
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Backpointer to Job, if needed
        /// </summary>
        /// <returns>The identifier.</returns>
        int JobId { get; set; }

        /// <summary>
        /// pieces to splice
        /// </summary>
        int JointCount { get; set; }
        /// <summary>
        /// Binding to the Elevation labor element
        /// </summary>
        /// <returns>The labor.</returns>
        FrameLabor Labor { get; set; }

        /// <summary>
        /// lineal feet total
        /// </summary>
        double LinealTotal { get; set; }
        /// <summary>
        /// The lites on an elevation
        /// </summary>
        LiteList Lites { get; }

        /// <summary>
        /// The name of Elevation
        /// </summary>
        /// <returns>The name.</returns>
        string Name { get; set; }

        /// <summary>
        /// number of cuts (pieces to cut)
        /// </summary>
        int NumberOfCuts { get; set; }

        /// <summary>
        /// number of joints
        /// </summary>
        int NumberOfJoints { get; set; }

        /// <summary>
        /// number of panels
        /// </summary>
        int NumberOfPanels { get; set; }

        /// <summary>
        /// What was the original height of the elevation
        /// </summary>
        /// <returns>The height.</returns>
        double OriginalHeight { get; set; }
        /// <summary>
        /// What was the original width of the elevation
        /// </summary>
        /// <returns>The width.</returns>
        double OriginalWidth { get; set; }

        /// <summary>
        /// Number of paired doors. The unframed pairs are doors over 72" in width
        /// </summary>
        int PairedDoorsCount { get; set; }
        /// <summary>
        /// Number of paired doors without transom, which is equivalent of unframed doors.
        /// The unframed pairs are doors over 72" in width.
        /// </summary>
        int PairedNonTransomDoorsCount { get; set; }

        /// <summary>
        /// How many of the elevations
        /// </summary>
        /// <returns>The quantity.</returns>
        int Quantity { get; set; }
        /// <summary>
        /// The number of panels
        /// </summary>
        /// <returns>The count.</returns>
        int RowCount { get; set; }
        /// <summary>
        /// The backpointer to Settings so that the elevation knows the job settings and such
        /// </summary>
        ElevationSettings Settings { get; set; }

        /// <summary>
        /// Number of single doors, (including transom over 72")
        /// </summary>
        int SingleDoorCount { get; set; }

        /// <summary>
        /// Number of single outswing or inswing doors, excluding transoms
        /// </summary>
        int SingleNonTransomDoorCount { get; set; }

        /// <summary>
        /// Sort order/index of the model
        /// </summary>
        int SortIndex { get; set; }

        /// <summary>
        /// Splice commands
        /// </summary>
        SpliceCommandList Splices { get; set; }

        /// <summary>
        /// Number of decimal places in all rounding 
        /// </summary>
        /// <returns>The unit accuracy.</returns>
        int UnitAccuracy { get; set; }

        /// <summary>
        /// The UTC date the model was last modified
        /// </summary>
        DateTime LastModified { get; set; }
    }
}
