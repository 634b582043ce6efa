/*
 * Two enums assign each labor category and each labor application type a fixed integer value, and
 * give every application type a display text through DescriptionAttribute from
 * System.ComponentModel, which can be read by reflection and is separate from the member name.
 */
using System.ComponentModel;

namespace FendeVio.Reports.Data;

/// <summary>
/// Labor category index order. DO NOT reorder, remove, or insert in the middle; match by ordinal.
/// </summary>
public enum LaborCategory
{
    /// <summary>
    /// The explicit values keep each ordinal fixed. Because Installation is 0, a LaborCategory
    /// field that is never assigned reads as Installation.
    /// </summary>
    Installation = 0,
    Fabrication = 1,
    Glazing = 2,
    /// <summary>
    /// Misc holds the highest value, 3, so a new category would take 4.
    /// </summary>
    Misc = 3
}

/// <summary>
/// Labor application types. DO NOT reorder or renumber; if a new type is added, append it to the end of this enum.
/// </summary>
public enum LaborApplication
{
    /// <summary>
    /// PerElevation is 0, so default(LaborApplication) is PerElevation. Each Description string is
    /// display text only, so renaming a member leaves the shown label unchanged.
    /// </summary>
    [Description("Per Elevation")]                       PerElevation = 0,
    [Description("Per Panel")]                           PerPanel = 1,
    [Description("Per Entrance")]                        PerEntrance = 2,
    [Description("Per Door Leaf")]                       PerDoorLeaf = 3,
    [Description("Per Pressure Plate Unit Measure")]     PerPressurePlateUnitMeasure = 4,
    [Description("Per Perimeter Unit Measure")]          PerPerimeterUnitMeasure = 5,
    [Description("Per Cut")]                             PerCut = 6,
    [Description("Per Joint")]                           PerJoint = 7,
    [Description("Per Glazier Per Lite")]                PerGlazierPerLite = 8,
    [Description("Per Lite Perimeter")]                  PerLitePerimeter = 9,
    [Description("Per Sill")]                            PerSill = 10,
    [Description("Per Horizontal")]                      PerHorizontal = 11,
    [Description("Per Head")]                            PerHead = 12,
    [Description("Per Wall Jamb")]                       PerWallJamb = 13,
    [Description("Per Door Jamb")]                       PerDoorJamb = 14,
    [Description("Per Intermediate Vertical")]           PerIntermediateVertical = 15,
    [Description("Per Operable Window")]                 PerOperableWindow = 16,
    /// <summary>
    /// The label drops the word "Measure" from the member name, and the same holds for the
    /// unit-measure members through PerReceptorUnitMeasure.
    /// </summary>
    [Description("Per Operable Window Perimeter Unit")]  PerOperableWindowPerimeterUnitMeasure = 17,
    [Description("Per Head Unit")]                       PerHeadUnitMeasure = 18,
    [Description("Per Sill Unit")]                       PerSillUnitMeasure = 19,
    [Description("Per Intermediate Horizontal Unit")]    PerIntermediateHorizontalUnitMeasure = 20,
    [Description("Per Intermediate Vertical Unit")]      PerIntermediateVerticalUnitMeasure = 21,
    [Description("Per Wall Jamb Unit")]                  PerWallJambUnitMeasure = 22,
    [Description("Per Receptor Unit")]                   PerReceptorUnitMeasure = 23,
    [Description("Per Vertical Splice")]                 PerVerticalSplice = 24,
    [Description("Per Jamb Splice")]                     PerJambSplice = 25,
    [Description("Per Head Splice")]                     PerHeadSplice = 26,
    [Description("Per Sill Splice")]                     PerSillSplice = 27,
    [Description("Per Head Receptor")]                   PerHeadReceptor = 28,
    [Description("Per Sill Receptor")]                   PerSillReceptor = 29,
    [Description("Per Lite")]                            PerLite = 30,
    [Description("Per Edge Joint")]                      PerEdgeJoint = 31,
    [Description("Per Receptor Joint")]                  PerReceptorJoint = 32,
    /// <summary>
    /// The label "Per Zone Bridge" differs from the name PerBridge. This is the highest value, 33,
    /// so the next appended type takes 34.
    /// </summary>
    [Description("Per Zone Bridge")]                     PerBridge = 33,
}
