using System;

namespace FendeVio.Models
{
    // Defines the fields used in configuring labels (this enumeration is designed to be able to be used on fields in GlassLiteLabel)
    public enum LabelField
    {
        /// <summary>
        /// None is minus one, so zero is Assembly, a real field, and it is also the unset default.
        /// </summary>
        None = -1,
        Assembly = 0,
        PartNumber = 1,
        Description = 2,
        StockNumber = 3,
        Job = 4,
        CutLabel = 5,
        ElevationMark = 6,
        ElevationDescription = 7,
        Finish = 8,
        AddedDrop = 9,
        MiterAngles = 10,
        Length = 11,
        JobElevationFull = 12,
        JobElevationShorthand = 13,
        AltPartNumber = 14,
        DisplayPartNumber = 15,
        // Members the label menu uses.
        LineNumber = 16,
        Width = 17,
        Height = 18,
        Quantity = 19,
        MaterialType = 20,
        MillLength = 21,
        Mullion = 22,
        Trim = 23,
        SashStile = 24,
        SashRail = 25,
        Interlock = 26,
        Sheets = 27,
        CustomCut = 28
    }

	/// <summary>
	/// Obsolete, so any use gives a compiler warning pointing to LabelSize.
	/// </summary>
	[Obsolete("Use LabelSize instead")]
	public enum LabelLayout 
	{
		SmallA,
		SmallB,
		LargeA,
		LargeB
	}

    public enum LabelSize {
        Small,
        Large
    }
}
