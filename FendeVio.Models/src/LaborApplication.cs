namespace FendeVio.Models
{
    /// <summary>
    /// The type of process that will be applied to add labor to the estimate.
    /// </summary>
    public enum LaborApplication
    {
        /// <summary> The sum of all input members will be used for the addition </summary>
        PerElevation,

        /// <summary> Each input member will be used as a part of the labor calculation</summary>
        PerPanel,

        /// <summary> The door leaf has no other context than a single leaf so this is an entrance </summary>
        PerEntrance,

        /// <summary> Labor is applied per door leaf. In this case (unlike `PerEntrance`),
        /// the sum of any parameter will be for that leaf and not all leaves combined. </summary>
        PerDoorLeaf,

        /// <summary> Labor is applied per unit of measure of an entrance. In this instance, the
        /// entrance is represented as the count of it's components and the sum of any
        /// members in that entrance can be used for input.</summary>
        PerPressurePlateUnitMeasure,

        /// <summary> Labor is applied per unit of measure of an entrance. In this instance, the
        /// entrance is represented as the count of it's components and the sum of any
        /// members in that entrance can be used for input.</summary>
        PerPerimeterUnitMeasure,
        /// <summary>
        /// Members from here on carry no comments; their value is the declaration position, so new
        /// entries go at the end to keep stored values stable.
        /// </summary>
        PerCut,
        PerJoint,
        PerGlazierPerLite,
        PerLitePerimeter,
        PerSill,
        PerHorizontal,
        PerHead,
        PerWallJamb,
        PerDoorJamb,
        PerIntermediateVertical,
        PerOperableWindow,
        PerOperableWindowPerimeterUnitMeasure,
        PerHeadUnitMeasure,
        PerSillUnitMeasure,
        PerIntermediateHorizontalUnitMeasure,
        PerIntermediateVerticalUnitMeasure,
        PerWallJambUnitMeasure,
        PerReceptorUnitMeasure,
        PerVerticalSplice,
        PerJambSplice,
        PerHeadSplice,
        PerSillSplice,
        PerHeadReceptor,
        PerSillReceptor,
        PerLite,
        PerEdgeJoint,
        PerReceptorJoint,
        PerBridge,
        // The v16 engine (FendeVio.Core) reads the values above; this one no screen offers.
        VMemberFabbing,
    }
}
