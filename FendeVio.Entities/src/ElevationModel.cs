using System;
using Newtonsoft.Json;
using FendeVio.Entities.Lists;
using FendeVio.Entities.Serialization;

namespace FendeVio.Entities
{
    /// <summary>
    /// Represents an elevation (drawing) contained with-in a job.
    /// </summary>
    public class ElevationModel:IElevationModel
    {
        public ElevationModel()
        {
            // Every collection is created here so a new elevation never holds null lists; a
            // deserializer may still replace them with whatever the file holds.
            Settings = new ElevationSettings();
            Commands = new ElevationCommandList();
            Doors = new DoorDictionary();
            DoorFrames = new DoorFrameDictionary();
            Splices = new SpliceCommandList();
            Lites = new LiteList();
        }
        

        /// <summary>
        /// Gets or sets unique id (pk) the of elevation.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets id of the job to which this elevation belongs.
        /// </summary>
        public int JobId
        {
            get;
            set;
        }

      
        /// <summary>
        /// Gets or sets id of framing system (if this elevation contains a frame).
        /// </summary>
        public int FrameId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the elevation.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the arbitrary code (part number).
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets numeric code specifiying the type of elevation this is (frame, glass only, cap only, adapter only, door only, window only)
        /// </summary>
        public ElevationType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sort index -- used for sorting elevations in the jobform elevation list, and sorting cutlists on reports.
        /// </summary>
        public int SortIndex
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the "pour" quantity.
        /// </summary>
        public int Quantity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the finish column.
        /// 1 = Mill
        /// 2 = Mill And Cap
        /// 3 = Clear
        /// 4 = Black
        /// 5 = Bronze
        /// 6 = Champagne
        /// </summary>
        public int FinishColumn
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the finish color.
        /// </summary>
        public string FinishColor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the original (unscaled) width.  Updated dynamically when calculating panel layouts.
        /// </summary>
        public double OriginalWidth
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the original (unscaled) height.  Updated dynamically when calculating panel layouts.
        /// </summary>
        public double OriginalHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the actual width.  This is the width after all adjustments (such as rakes) have been applied and the lengths have been scaled.
        /// </summary>
        public double ActualWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets number of panels in this elevation.
        /// </summary>
        public int NumberOfPanels
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets framing system for this elevation.
        /// </summary>
        public FramingSystem Frame
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets list of layout commands specifying how to lay this elevation out.
        /// </summary>
        public ElevationCommandList Commands
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the date this elevation's file was last updated (saved).
        /// </summary>
        public DateTime LastModified
        {
            get;
            set;
        }


        /// <summary>
        /// Not written to the job file, so after loading it reads as zero until code sets it again.
        /// </summary>
        [JsonIgnore]
        public int UnitAccuracy { get; set; }

        
        /// <summary>
        /// Gets or sets collection of doors that belong to this elevation.
        /// </summary>
        public DoorDictionary Doors
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets collection of door frames that belong to this elevation.
        /// </summary>
        public DoorFrameDictionary DoorFrames
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or settings elevation settings.
        /// </summary>
        public ElevationSettings Settings
        {
            get;
            set;
        }
         
        /// <summary>
        /// Unlike the collections, Labor is not created in the constructor and stays null until
        /// assigned.
        /// </summary>
        public FrameLabor Labor { get; set; }

         

        
        /// <summary>
        /// Gets or sets a collection of splices that belong to this elevation.
        /// </summary>
        public SpliceCommandList Splices
        {
            get;
            set;
        }

        /// <summary>
        /// Frame and glass totals below are marked JsonIgnore, so they are not stored and have to
        /// be worked out again after each load.
        /// </summary>
        [JsonIgnore]
        public double FrameArea { get; set; }

        [JsonIgnore]
        public double FramePerimeter { get; set; }
        
         


        /// <summary>
        /// Gets count of the total number of glass panes in this elevation.
        /// </summary>
        [JsonIgnore]
        public int GlassCount { get; set; }

        /// <summary>
        /// Gets total area (in square inches) of all glass in this elevation.
        /// </summary>
        [JsonIgnore]
        public double GlassArea { get; set; }

        /// <summary>
        /// Gets total perimeter (in inches) of all glass in this elevation.
        /// </summary>
        [JsonIgnore]
        public double GlassPerimeter { get; set; }

        /// <summary>
        /// Gets total area (in square inches) of all doors in this elevation.
        /// </summary>
        [JsonIgnore]
        public double DoorArea { get; set; }

        /// <summary>
        /// Gets or sets total number of door entrances in this elevation.
        /// </summary>
        [JsonIgnore]
        public int SingleDoorCount { get; set; }

        /// <summary>
        /// Gets the total number of single-leaf, non-transom doors.
        /// </summary>
        [JsonIgnore]
        public int SingleNonTransomDoorCount { get; set; }


        /// <summary>
        /// Gets total perimeter (in inches) of all doors in this elevation.
        /// </summary>
        [JsonIgnore]
        public double DoorPerimeter { get; set; }


        /// <summary>
        /// Gets or sets total number of assemblies (door entrances comprised of two one-leaf doors,
        /// combined into one assembly or header).  e.g. this doesn't represent the true total number of door-ways.  
        /// If you want that, you need to use this calculation to determine it: 
        /// <example>= CountOfDoorEntrances + (2 * CountOfDoorAssemblies)</example>
        /// </summary>
        [JsonIgnore]
        public int PairedDoorsCount { get; set; }

        /// <summary>
        /// Gets the total number of paired, non-transom leaf doors.
        /// </summary>
        [JsonIgnore]
        public int PairedNonTransomDoorsCount { get; set; }


        /// <summary>
        /// Gets or sets total number of cuts in elevation.
        /// </summary>
        [JsonIgnore]
        public int CutCount { get; set; }


        /// <summary>
        /// Gets or sets total number of joints in the elevation.
        /// </summary>
        [JsonIgnore]
        public int JointCount { get; set; }



        /// <summary>
        /// Gets the total number of horizontal joints in this elevation.
        /// </summary>
        [JsonIgnore]
        public int RowCount { get; set; }


        /// <summary>
        /// Gets the total lineal amount (when using the M-Lineal calculator)
        /// </summary>
        [JsonIgnore]
        public double LinealTotal { get; set; }

        /// <summary>
        /// Gets or sets a list of lites that need to be measured when performing lite-cutting calculations.
        /// </summary>
        public LiteList Lites
        {
            get;
            set;
        }
        
        /// <summary>
        /// Kept only so older callers still compile; it is not serialized, and CutCount is the
        /// value that is saved as part of the model.
        /// </summary>
        [JsonIgnore]
        [Obsolete]
        public int NumberOfCuts { get; set; }

        /// <summary>
        /// Kept only so older callers still compile; it is not serialized, and JointCount is the
        /// value that is saved as part of the model.
        /// </summary>
        [JsonIgnore]
        [Obsolete]
        public int NumberOfJoints { get; set; }
       

    }

    
    
    
}
