/*
 * Lists the kinds an EntrancePart can have, covering frame, transom, leaf, plan, wrap and
 * annotation pieces.
 */
namespace FendeVio.Core.Entrances.Geometry
{
    public enum EntrancePartKind
    {
        FrameLeftJamb,
        FrameRightJamb,
        FrameHeader,
        TransomHeader,
        TransomLite,
        TransomStop,
        Threshold,
        FrameRemovableMullion,
        /// <summary>
        /// EntranceDimensionBuilder takes the first part of this kind as the span for the overall
        /// width and height dimensions.
        /// </summary>
        FrameOpening,
        LeafOutline,
        LeafHingeStile,
        LeafLockStile,
        LeafMeetingStile,
        LeafTopRail,
        LeafBottomRail,
        LeafMidRail,
        LeafGlassStop,
        LeafLite,
        SwingIndicator,
        PlanJamb,
        PlanLeaf,
        PlanLeafOpen,
        PlanSwingArc,
        // Members the v16 engine (FendeVio.Core) uses.
        PlanFixedPanel,
        PlanLeafPanel,
        WrapLeft,
        WrapLeftInner,
        WrapRight,
        WrapRightInner,
        // Members the screens use.
        DimensionLine,
        TravelClearanceArc,
    }
}
