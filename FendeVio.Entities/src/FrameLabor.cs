using System;
using Newtonsoft.Json;

namespace FendeVio.Entities
{
    /// <summary>
    /// Defines a single frame labor instance.
    /// </summary>
    public class FrameLabor
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id representing the FrameLabor.id.</value>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets the job id.
        /// 
        /// Not tracked for now - but potentially slated for future use.
        /// </summary>
        /// <value>The job id representing the FrameLabor.job_id.</value>
        public int JobId { get; set; }
        /// <summary>
        /// Gets or sets the elevation id.
        /// 
        /// Not tracked for now - but potentially slated for future use.
        /// </summary>
        /// <value>The elev_id.</value>
        public int ElevationId { get; set; }
        /// <summary>
        /// Gets or sets the type of the frame.
        /// </summary>
        /// <value>The type of the frame.</value>
        public string? FrameType { get; set; }
        /// <summary>
        /// Gets or sets the cut quantity.
        /// </summary>
        /// <value>The cut quantity.</value>
        public short CutQuantity { get; set; }
        /// <summary>
        /// Gets or sets the time per cut.
        /// </summary>
        /// <value>The time per cut.</value>
        public float TimePerCut { get; set; }
        /// <summary>
        /// Gets or sets the joint quantity.
        /// </summary>
        /// <value>The joint quantity.</value>
        public short JointQuantity { get; set; }
        /// <summary>
        /// Gets or sets the fab time per joint.
        /// </summary>
        /// <value>The fab time per joint.</value>
        public float FabTimePerJoint { get; set; }
        /// <summary>
        /// Gets or sets the fab time per elev.
        /// </summary>
        /// <value>The fab time per elev.</value>
        public float FabTimePerElev { get; set; }
        /// <summary>
        /// Gets or sets the install per joint.
        /// </summary>
        /// <value>The install per joint.</value>
        public float InstallPerJoint { get; set; }
        /// <summary>
        /// Gets or sets the install per elev.
        /// </summary>
        /// <value>The install per elev.</value>
        public float InstallPerElev { get; set; }
        /// <summary>
        /// Gets or sets the face press plate time.
        /// </summary>
        /// <value>The face press plate time.</value>
        public float FacePressPlateTime { get; set; }
        /// <summary>
        /// Gets or sets the row count.
        /// </summary>
        /// <value>The row count.</value>
        public short RowCount { get; set; }
        /// <summary>
        /// Gets or sets the Standard width, Thu Door Quantity.
        /// </summary>
        /// <value>The Thu door quantity.</value>
        public short SwTDoorQuantity { get; set; }
        /// <summary>
        /// Gets or sets the Standard width 2x Heigh Quantity.
        /// </summary>
        /// <value>The Thu door quantity.</value>
        public short SnTDoorQuantity { get; set; }
        /// <summary>
        /// Gets or sets the single DR_nt_fab value, Standard width, Thu Door Fab Rate.
        /// </summary>
        /// <value>The standard width thu fab rate.</value>
        public float SingleDrnTFab { get; set; }
        /// <summary>
        /// Gets or sets the single DR_nt_inst, Standard width, Thu Door Install Rate.
        /// </summary>
        /// <value>The standard width thu Install Rate.</value>
        public float SingleDrnTInstall { get; set; }
        /// <summary>
        /// Gets or sets the single DR_wt_fab, Standard width, Thu Door Fab Rate.
        /// </summary>
        /// <value>The standard width 2x Height Thu Fab Rate.</value>
        public float SingleDrwTFab { get; set; }
        /// <summary>
        /// Gets or sets the single DR_wt_inst, Standard width 2x Height, Thu Door Install Rate.
        /// </summary>
        /// <value>The standard width 2x Height thu Install Rate.</value>
        public float SingleDrwTInstall { get; set; }
        /// <summary>
        /// Gets or sets the PW_TQty, Pair Standard Width Thu Door Quantity.
        /// </summary>
        /// <value>The Pair Standard width Thu door quantity.</value>
        public short PwTDoorQuantity { get; set; }
        /// <summary>
        /// Gets or sets the PW_2xHQty, Pair Standard Width 2x Height Thu Door Quantity.
        /// </summary>
        /// <value>The Pair standard width 2x Height Thu door quantity.</value>
        public short PnTDoorQuantity { get; set; }
        /// <summary>
        /// Gets or sets the pair DR_nt_fab, Pair Standard width, Thu Door Fab Rate.
        /// </summary>
        /// <value>The Pair standard width thu fab rate.</value>
        public float PairDrnTFab { get; set; }
        /// <summary>
        /// Gets or sets the pair DR_nt_inst, Pair Standard width, Thu Door Install Rate.
        /// </summary>
        /// <value>The Pair standard width thu Install Rate.</value>
        public float PairDrnTInstall { get; set; }
        /// <summary>
        /// Gets or sets the pair DR_wt_fab, Pair Standard width, Thu Door Fab Rate.
        /// </summary>
        /// <value>The Pair standard width 2x Height Thu Fab Rate.</value>
        public float PairDrwTFab { get; set; }
        /// <summary>
        /// Gets or sets the pair DR_wt_inst, Pair Standard width 2x Height, Thu Door Install Rate.
        /// </summary>
        /// <value>The Pair standard width 2x Height thu Install Rate.</value>
        public float PairDrwTInstall { get; set; }
        /// <summary>
        /// Gets or sets the door adjust.
        /// </summary>
        /// <value>The door adjust.</value>
        public float DoorAdjust { get; set; }
        /// <summary>
        /// Gets or sets the Dr_hrdwr_Fab.
        /// </summary>
        /// <value>The Dr_hrdwr_Fab.</value>
        public float DrHrdwrFab { get; set; }
        /// <summary>
        /// Gets or sets the Dr_hrdwr_Install.
        /// </summary>
        /// <value>The Dr_hrdwr_Install.</value>
        public float DrHrdwrInstall { get; set; }
        /// <summary>
        /// Gets or sets the added vinyl install.
        /// </summary>
        /// <value>The added vinyl install.</value>
        public float AddedVinylInstall { get; set; }
        /// <summary>
        /// Gets or sets the glass cutting.
        /// </summary>
        /// <value>The glass cutting.</value>
        public float GlassCutting { get; set; }
        /// <summary>
        /// Gets or sets the perimeter caulk.
        /// </summary>
        /// <value>The perimeter caulk.</value>
        public float PerimeterCaulk { get; set; }
        /// <summary>
        /// Gets or sets the added caulking.
        /// </summary>
        /// <value>The added caulking.</value>
        public float AddedCaulking { get; set; }
        /// <summary>
        /// Gets or sets the structural sealant.
        /// </summary>
        /// <value>The structural sealant.</value>
        public float StructuralSealant { get; set; }
        /// <summary>
        /// Gets or sets the misc clips putty.
        /// </summary>
        /// <value>The misc clips putty.</value>
        public float MiscClipsPutty { get; set; }
        /// <summary>
        /// Gets or sets the break metal install.
        /// </summary>
        /// <value>The break metal install.</value>
        public float BreakMetalInstall { get; set; }
        /// <summary>
        /// Gets or sets the misc elevation labor.
        /// </summary>
        /// <value>The misc elevation labor.</value>
        public float MiscElevLabor { get; set; }
        /// <summary>
        /// Gets or sets the fab rate.
        /// </summary>
        /// <value>The fab rate.</value>
        public Decimal FabRate { get; set; }
        /// <summary>
        /// Gets or sets the install rate.
        /// </summary>
        /// <value>The install rate.</value>
        public Decimal InstallRate { get; set; }
        /// <summary>
        /// Gets or sets the glazing rate.
        /// </summary>
        /// <value>The glazing rate.</value>
        public Decimal GlazingRate { get; set; }
        /// <summary>
        /// Gets or sets the misc rate.
        /// </summary>
        /// <value>The misc rate.</value>
        public Decimal MiscRate { get; set; }
        /// <summary>
        /// Gets or sets the user id.
        /// 
        /// Not tracked for now - but potentially slated for future use.
        /// </summary>
        /// <value>The id of the user that made the edit.</value>
        [Obsolete]
        [JsonIgnore]
        public Int32 UserId { get; set; }
        /// <summary>
        /// Gets or sets the edit date.
        /// 
        /// Not tracked for now - but potentially slated for future use.
        /// </summary>
        /// <value> The date of the last edit.</value>
        [Obsolete]
        [JsonIgnore]
        public DateTime EditDate { get; set; }
        /// <summary>
        /// Gets the additional frame rate to be added for each panel.
        /// </summary>
        /// <value>The additional frame rate to be added for each panel.</value>
        public Single FabTimePerPanel { get; set; }
        /// <summary>
        /// Gets the additional frame install-rate to be added for each panel.
        /// </summary>
        /// <value>The additional frame install-rate to be added for each panel.</value>
        public Single InstallPerPanel { get; set; }
    }
}
