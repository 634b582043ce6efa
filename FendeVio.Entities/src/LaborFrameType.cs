/*
 * Stores per-frame-type labor figures: times for cutting, fabrication, installation, caulking and
 * glazing work, plus hourly rates for fabrication, install, glazing and miscellaneous labor. The
 * class holds these numbers only and does no arithmetic with them.
 */
using System;

namespace FendeVio.Entities
{
    public class LaborFrameType
    {
        public int Id { get; set; }
        public String FrameType { get; set; }

        public float TimePerCut { get; set; }

        public float FabTimePerJoint { get; set; }
        public float FabTimePerElevation { get; set; }
        public float FabTimePerPanel { get; set; }
        /// <summary>
        /// Door times are split by single or pair and by with or without transom, which gives four
        /// values each for fabrication and installation.
        /// </summary>
        public float FabTimeSingleDoorWithTransom { get; set; }
        public float FabTimeSingleDoorWithoutTransom { get; set; }
        public float FabTimePairDoorWithTransom { get; set; }
        public float FabTimePairDoorWithoutTransom { get; set; }
        public float FabTimeDoorHardware { get; set; }

        public float PerimeterCaulkingTimePerFoot { get; set; }
        public float StructuralSealantTime { get; set; }
        public float MiscClipsPuttyTime { get; set; }
        public float BreakMetalTime { get; set; }
        public float MiscElevationLaborTime { get; set; }

        public float InstallTimePerJoint { get; set; }
        public float InstallTimePerElevation { get; set; }
        public float InstallTimePerPanel { get; set; }
        public float InstallTimeSingleDoorWithTransom { get; set; }
        public float InstallTimeSingleDoorWithoutTransom { get; set; }
        public float InstallTimePairDoorWithTransom { get; set; }
        public float InstallTimePairDoorWithoutTransom { get; set; }
        public float InstallTimePerDoor { get; set; }
        public float InstallTimeDoorHardware { get; set; }
        
        public float AdditionalGasketInstallTime { get; set; }
        public float GlassCuttingTime { get; set; }
        public float AdditionalCaulkingTime { get; set; }
        public float PressurePlateTimePerFoot { get; set; }

        /// <summary>
        /// The rates are decimal while the times are float, so multiplying one by the other needs
        /// an explicit conversion.
        /// </summary>
        public decimal HourlyFabricationRate { get; set; }
        public decimal HourlyInstallRate { get; set; }
        public decimal HourlyGlazingRate { get; set; }
        public decimal HourlyMiscRate { get; set; }
    }
}
