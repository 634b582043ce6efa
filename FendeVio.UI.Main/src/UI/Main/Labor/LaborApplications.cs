/*
 * Supplies the labor application choices for a dropdown by pairing each LaborApplication enum
 * value with a display label. A single static method holds no state and takes one flag that
 * selects foot or meter wording for the length-based rates. Since both lists carry the same values
 * in different orders, any code that reads a chosen item should go by its enum value rather than
 * by its position in the list.
 */
using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.CommonModels;

namespace FendeVio.UI.Main.Labor;
/// <summary>
/// Holds no fields or cache, so each call builds its DropdownItem objects afresh and repeated calls
/// never share an instance.
/// </summary>
public static class LaborApplications
{
    /// <summary>
    /// Returns a new list on every call, so callers may change it freely; the same enum values
    /// appear in both lists and only the labels and order differ.
    /// </summary>
    public static List<DropdownItem> GetDropdownItems(bool useMetricTerminology = false)
    {
        // The imperial list is used by default; pass true to get meter wording for the
        // length-based rates.
        if (!useMetricTerminology)
        {
            // The imperial order groups the single-count rates first, then the per-foot rates,
            // then the splices and joints, while the metric list moves PerHeadReceptor,
            // PerSillReceptor and PerLite down after the splices and swaps PerWallJambUnitMeasure
            // with PerIntermediateVerticalUnitMeasure. Index 11, for example, is PerHeadReceptor
            // here but PerGlazierPerLite in the metric list, so switching terminology can shift a
            // saved position. Some labels also differ by more than foot or meter:
            // PerIntermediateVertical reads "Per Vertical" here, and PerBridge reads "Per Zone
            // Bridge".
            return
            [
               new (LaborApplication.PerElevation, "Per Elevation"),
                new (LaborApplication.PerPanel, "Per Panel"),
                new (LaborApplication.PerEntrance, "Per Entrance"),
                new (LaborApplication.PerDoorLeaf, "Per Door Leaf"),
                new (LaborApplication.PerCut, "Per Cut"),
                new (LaborApplication.PerJoint, "Per Joint"),
                new (LaborApplication.PerHead, "Per Head"),
                new (LaborApplication.PerSill, "Per Sill"),
                new (LaborApplication.PerHorizontal, "Per Horizontal"),
                new (LaborApplication.PerWallJamb, "Per Wall Jamb"),
                new (LaborApplication.PerIntermediateVertical, "Per Vertical"),
                new (LaborApplication.PerHeadReceptor, "Per Head Receptor"),
                new (LaborApplication.PerSillReceptor, "Per Sill Receptor"),
                new (LaborApplication.PerLite, "Per Lite"),
                new (LaborApplication.PerGlazierPerLite, "Per Lite per Glazier"),
                new (LaborApplication.PerOperableWindow, "Per Operable Window"),
                new (LaborApplication.PerPerimeterUnitMeasure, "Per foot Elevation Perimeter"),
                new (LaborApplication.PerLitePerimeter, "Per foot Lite Perimeter"),
                new (LaborApplication.PerOperableWindowPerimeterUnitMeasure, "Per foot Operable Window Perimeter"),
                new (LaborApplication.PerPressurePlateUnitMeasure, "Per foot Pressure Plate"),
                new (LaborApplication.PerHeadUnitMeasure, "Per foot Head"),
                new (LaborApplication.PerSillUnitMeasure, "Per foot Sill"),
                new (LaborApplication.PerIntermediateHorizontalUnitMeasure, "Per foot Intermediate Horizontal"),
                new (LaborApplication.PerReceptorUnitMeasure, "Per foot Receptor"),
                new (LaborApplication.PerWallJambUnitMeasure, "Per foot Wall Jamb"),
                new (LaborApplication.PerIntermediateVerticalUnitMeasure, "Per foot Intermediate Vertical"),
                new (LaborApplication.PerJambSplice, "Per Jamb Splice"),
                new (LaborApplication.PerVerticalSplice, "Per Vertical Splice"),
                new (LaborApplication.PerHeadSplice, "Per Head Splice"),
                new (LaborApplication.PerSillSplice, "Per Sill Splice"),
                new (LaborApplication.PerEdgeJoint, "Per Edge Joint"),
                new (LaborApplication.PerReceptorJoint, "Per Receptor Joint"),
                new (LaborApplication.PerBridge, "Per Zone Bridge"),
            ];
        }
        else
        {
            // In the metric list the per-unit-measure values keep their enum names and are labelled per
            // meter, so only the display text changes, not the stored value.
            return new List<DropdownItem>
            {
                new (LaborApplication.PerElevation, "Per Elevation"),
                new (LaborApplication.PerPanel, "Per Panel"),
                new (LaborApplication.PerEntrance, "Per Entrance"),
                new (LaborApplication.PerDoorLeaf, "Per Door Leaf"),
                new (LaborApplication.PerCut, "Per Cut"),
                new (LaborApplication.PerJoint, "Per Joint"),
                new (LaborApplication.PerHead, "Per Head"),
                new (LaborApplication.PerSill, "Per Sill"),
                new (LaborApplication.PerHorizontal, "Per Horizontal"),
                new (LaborApplication.PerWallJamb, "Per Wall Jamb"),
                new (LaborApplication.PerIntermediateVertical, "Per Intermediate Vertical"),
                new (LaborApplication.PerGlazierPerLite, "Per Lite per Glazier"),
                new (LaborApplication.PerOperableWindow, "Per Operable Window"),

                new (LaborApplication.PerPerimeterUnitMeasure, "Per meter Elevation Perimeter"),
                new (LaborApplication.PerLitePerimeter, "Per meter per Lite Perimeter"),
                new (LaborApplication.PerOperableWindowPerimeterUnitMeasure, "Per meter Operable Window Perimeter"),
                new (LaborApplication.PerPressurePlateUnitMeasure, "Per meter Pressure Plate"),
                new (LaborApplication.PerHeadUnitMeasure, "Per meter Head"),
                new (LaborApplication.PerSillUnitMeasure, "Per meter Sill"),
                new (LaborApplication.PerIntermediateHorizontalUnitMeasure, "Per meter Intermediate Horizontal"),
                new (LaborApplication.PerReceptorUnitMeasure, "Per meter Receptor"),
                new (LaborApplication.PerIntermediateVerticalUnitMeasure, "Per meter Intermediate Vertical"),
                new (LaborApplication.PerWallJambUnitMeasure, "Per meter Wall Jamb"),
                new (LaborApplication.PerJambSplice, "Per Jamb Splice"),
                new (LaborApplication.PerVerticalSplice, "Per Vertical Splice"),
                new (LaborApplication.PerHeadSplice, "Per Head Splice"),
                new (LaborApplication.PerSillSplice, "Per Sill Splice"),
                new (LaborApplication.PerHeadReceptor, "Per Head Receptor"),
                new (LaborApplication.PerSillReceptor, "Per Sill Receptor"),
                new (LaborApplication.PerLite, "Per Lite"),
                new (LaborApplication.PerEdgeJoint, "Per Edge Joint"),
                new (LaborApplication.PerReceptorJoint, "Per Receptor Joint"),
                new (LaborApplication.PerBridge, "Per Bridge"),
            };
        }
    }
}
