using System.Collections.Generic;
using FendeVio.Models;
using FendeVio.CommonModels;

namespace FendeVio.UI.Main.Labor;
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
                new (LaborApplication.PerVertical, "Per Vertical"),
                new (LaborApplication.PerHeadReceptor, "Per Head Receptor"),
                new (LaborApplication.PerSillReceptor, "Per Sill Receptor"),
                new (LaborApplication.PerLite, "Per Lite"),
                new (LaborApplication.PerLitePerGlazier, "Per Lite per Glazier"),
                new (LaborApplication.PerOperableWindow, "Per Operable Window"),
                new (LaborApplication.PerFootElevation, "Per foot Elevation Perimeter"),
                new (LaborApplication.PerFootLitePerimeter, "Per foot Lite Perimeter"),
                new (LaborApplication.PerFootWindowPerimeter, "Per foot Operable Window Perimeter"),
                new (LaborApplication.PerFootPressurePlate, "Per foot Pressure Plate"),
                new (LaborApplication.PerFootHead, "Per foot Head"),
                new (LaborApplication.PerFootSill, "Per foot Sill"),
                new (LaborApplication.PerFootHorizontal, "Per foot Intermediate Horizontal"),
                new (LaborApplication.PerFootReceptor, "Per foot Receptor"),
                new (LaborApplication.PerFootWallJamb, "Per foot Wall Jamb"),
                new (LaborApplication.PerFootVertical, "Per foot Intermediate Vertical"),
                new (LaborApplication.PerSplicedJamb, "Per Jamb Splice"),
                new (LaborApplication.PerSplicedVertical, "Per Vertical Splice"),
                new (LaborApplication.PerSplicedHead, "Per Head Splice"),
                new (LaborApplication.PerSplicedSill, "Per Sill Splice"),
                new (LaborApplication.PerEdgeJoint, "Per Edge Joint"),
                new (LaborApplication.PerReceptorJoint, "Per Receptor Joint"),
                new (LaborApplication.PerZoneBridge, "Per Zone Bridge"),
            ];
        }
        else
        {
            // In the metric list the PerFoot values keep their enum names and are labelled per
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
                new (LaborApplication.PerVertical, "Per Intermediate Vertical"),
                new (LaborApplication.PerLitePerGlazier, "Per Lite per Glazier"),
                new (LaborApplication.PerOperableWindow, "Per Operable Window"),

                new (LaborApplication.PerFootElevation, "Per meter Elevation Perimeter"),
                new (LaborApplication.PerFootLitePerimeter, "Per meter per Lite Perimeter"),
                new (LaborApplication.PerFootWindowPerimeter, "Per meter Operable Window Perimeter"),
                new (LaborApplication.PerFootPressurePlate, "Per meter Pressure Plate"),
                new (LaborApplication.PerFootHead, "Per meter Head"),
                new (LaborApplication.PerFootSill, "Per meter Sill"),
                new (LaborApplication.PerFootHorizontal, "Per meter Intermediate Horizontal"),
                new (LaborApplication.PerFootReceptor, "Per meter Receptor"),
                new (LaborApplication.PerFootVertical, "Per meter Intermediate Vertical"),
                new (LaborApplication.PerFootWallJamb, "Per meter Wall Jamb"),
                new (LaborApplication.PerSplicedJamb, "Per Jamb Splice"),
                new (LaborApplication.PerSplicedVertical, "Per Vertical Splice"),
                new (LaborApplication.PerSplicedHead, "Per Head Splice"),
                new (LaborApplication.PerSplicedSill, "Per Sill Splice"),
                new (LaborApplication.PerHeadReceptor, "Per Head Receptor"),
                new (LaborApplication.PerSillReceptor, "Per Sill Receptor"),
                new (LaborApplication.PerLite, "Per Lite"),
                new (LaborApplication.PerEdgeJoint, "Per Edge Joint"),
                new (LaborApplication.PerReceptorJoint, "Per Receptor Joint"),
                new (LaborApplication.PerZoneBridge, "Per Bridge"),
            };
        }
    }
}
