using System;
using System.Drawing;

/// <summary>
/// Display options for elevation drawings; every value a new instance gets is set in the
/// constructor or in a property initializer.
/// </summary>
public class DrawingSettings
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DrawingSettings"/> class.
	/// </summary>
	public DrawingSettings()
	{
		//
		// New settings must be changed in the drawing settings page in winbidlator too!
		//
		BackgroundColor = 0;
		// Bubble and label sizes are drawing units, and the label size is half the bubble size by
		// default.
		BubbleSize = 3.0;
		BubbleLabelSize = 1.5;
		UseSimpleBubbles = true;
		ShowFeetInDimensions = false;
		// Colours are plain integer indexes, not System.Drawing colours; the existing comment
		// names index 1 as red.
		DimensionColor = 1; // Red
		// Three flags choose the datum for horizontal positions; by default only the subsill datum
		// is on, and nothing here stops a caller from setting more than one.
		DrawHorizontalPositionsFromTopOfSubSill = false;
		DrawHorizontalPositionsFromSubsill = true;
        DrawHorizontalPositionsFromFinishFloor = false;
		DrawWallJambDimension = false;
		DrawDoorJambDimension = true;
		DrawRoughOpeningDimension = true;
		DrawElevationBubbles = false;
		DrawDimensionLabels = true;
		// Scale applied to details of small members; 0.33 draws them at about a third of full
		// size.
		DetailScale = 0.33;
		// Still set so that saved settings keep the field, even though the property is marked
		// obsolete.
		OneBubblePerType = true;
		ShowLayerLeftDimensions = true;
		ShowLayerRightDimensions = true;
		ShowLayerTopDimensions = true;
		ShowLayerGlassLabels = false;
		ShowLayerGlassSizes = false;
		ShowLayerCaulkJoint = true;
		ShowLayerCallouts = false;
		ShowLayerGlass = false;
		ShowLayerMetal = true;
		// ShowLayerMetal is assigned twice with the same value, and ShowLayerFaceCovers is never
		// set here, so it starts false.
		ShowLayerMetal = true;
		ShowLayerDoors = true;
		OnlyShowGlassInfoForAssignedGlass = true;
		ShowJobName = true;
		ShowElevationCode = true;   
		ShowSortNumber = true;   
		ShowElevationName = true;   
		ShowElevationQuantity = true;   
		ShowFramingSystem = true;   
		ShowFinish = true;   
		ShowCurrentDate = false;   
		UseCustomElevationDescriptionFormat = false;  
		// A new instance starts with the built-in template, so the format is never null unless a
		// caller clears it.
		ElevationDescriptionFormat = ElevationDescriptionFormatDefault;
		RoundLastPanel = false;
		HorizontalGlassStopsRunFullLength = true;
		// Number of decimal places used when dimensions are shown as decimals.
		DecimalPrecision = 4;
		// In the dimension texts, "<>" is the slot for the measured value and the rest is the
		// label around it, e.g. 96 inches becomes "96 R.O.".
		DimensionTextRoughOpening = "<> R.O.";     
		DimensionTextWallJamb = "<> Wall Jamb";      
		DimensionTextDoorJamb = "<> Dr Jamb";        
		DimensionTextFrame = "<> Frame";          
		// The doubled backslash stores a single backslash followed by X in the string, so it
		// reaches the drawing as a formatting code and is not an escape here.
		DimensionTextDaylightOpening = "<>\\XDLO";          
		DimensionTextEntrance = "<> Entrance"; 
		DimensionTextHorizontalsFromFinishFloor = "<> AFF";
		GlassHatchPattern = 5;
	}

	/// <summary>
	/// Template for the elevation description; each {Name} token is replaced with a job or
	/// elevation value, and \r\n splits it into three lines.
	/// </summary>
	const string ElevationDescriptionFormatDefault = "Job #: {JobName}, Window {Code} ({Quantity} Thus)\r\nFinish: {Finish}, {FramingSystem}\r\n{CurrentDate}";

	/// <summary>
	/// Gets or sets the background color.
	/// </summary>
	/// <value>The background color.</value>
	public int BackgroundColor { get; set; }

	/// <summary>
	/// Gets or sets the color of the dimension.
	/// </summary>
	/// <value>The color of the dimension.</value>
	public int DimensionColor { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [show feet in dimensions].
	/// </summary>
	/// <value><c>true</c> if [show feet in dimensions]; otherwise, <c>false</c>.</value>
	public bool ShowFeetInDimensions { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw horizontal positions from top of sub sill].
	/// </summary>
	/// <value>
	/// 	<c>true</c> if [draw horizontal positions from top of sub sill]; otherwise, <c>false</c>.
	/// </value>
	public bool DrawHorizontalPositionsFromTopOfSubSill { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw horizontal positions from sub sill].
	/// </summary>
	/// <value>
	/// 	<c>true</c> if [draw horizontal positions from sub sill]; otherwise, <c>false</c>.
	/// </value>
	public bool DrawHorizontalPositionsFromSubsill { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw wall jamb dimension].
	/// </summary>
	/// <value><c>true</c> if [draw wall jamb dimension]; otherwise, <c>false</c>.</value>
	public bool DrawWallJambDimension { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw door jamb dimension].
	/// </summary>
	/// <value><c>true</c> if [draw door jamb dimension]; otherwise, <c>false</c>.</value>
	public bool DrawDoorJambDimension { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw elevation bubbles].
	/// </summary>
	/// <value><c>true</c> if [draw elevation bubbles]; otherwise, <c>false</c>.</value>
	public bool DrawElevationBubbles { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [draw dimension labels].
	/// </summary>
	/// <value><c>true</c> if [draw dimension labels]; otherwise, <c>false</c>.</value>
	public bool DrawDimensionLabels { get; set; }

	/// <summary>
	/// Gets or sets the DrawingSettings.UseSimpleBubbles.
	/// </summary>
	/// <value>Whether to use simple bubbles or IxbeFen 4.3-style bubbles.</value>
	public bool UseSimpleBubbles { get; set; }

	/// <summary>
	/// Gets or sets the size of the bubble.
	/// </summary>
	/// <value>The size of the bubble.</value>
	public double BubbleSize { get; set; }

	/// <summary>
	/// Gets or sets the size of the bubble label.
	/// </summary>
	/// <value>Size of the bubble label.</value>
	public double BubbleLabelSize { get; set; }

	/// <summary>
	/// Gets or sets the size of the detail for small members.
	/// </summary>
	/// <value>The size of the detail.</value>
	public double DetailScale { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to draw one bubble per part
	/// or one bubble per partType.
	/// </summary>
	/// <value>
	/// 	<c>true</c> one bubble per partType; otherwise, <c>false</c> one bubble per partID.
	/// </value>
	[Obsolete("Option is no longer used as of 15.4.1")]
	public bool OneBubblePerType { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show left dimensions].
	/// </summary>
	/// <value><c>true</c> if [show left dimensions]; otherwise, <c>false</c>.</value>
	public bool ShowLayerLeftDimensions { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show right dimensions].
	/// </summary>
	/// <value><c>true</c> if [show right dimensions]; otherwise, <c>false</c>.</value>
	public bool ShowLayerRightDimensions { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show top dimensions].
	/// </summary>
	/// <value><c>true</c> if [show top dimensions]; otherwise, <c>false</c>.</value>
	public bool ShowLayerTopDimensions { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show glass labels].
	/// </summary>
	/// <value><c>true</c> if [show glass labels]; otherwise, <c>false</c>.</value>
	public bool ShowLayerGlassLabels { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show glass sizes].
	/// </summary>
	/// <value><c>true</c> if [show glass sizes]; otherwise, <c>false</c>.</value>
	public bool ShowLayerGlassSizes { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show caulk joint].
	/// </summary>
	/// <value><c>true</c> if [show caulk joint]; otherwise, <c>false</c>.</value>
	public bool ShowLayerCaulkJoint { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show callouts].
	/// </summary>
	/// <value><c>true</c> if [show callouts]; otherwise, <c>false</c>.</value>
	public bool ShowLayerCallouts { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show glass].
	/// </summary>
	/// <value><c>true</c> if [show glass]; otherwise, <c>false</c>.</value>
	public bool ShowLayerGlass { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show metal].
	/// </summary>
	/// <value><c>true</c> if [show metal]; otherwise, <c>false</c>.</value>
	public bool ShowLayerMetal { get; set; }

	/// <summary>
    /// Gets or sets a value indicating whether to [show layer face cover extents].
	/// </summary>
    /// <value><c>true</c> if [show layer face cover extents]; otherwise, <c>false</c>.</value>
    public bool ShowLayerFaceCovers { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show doors].
	/// </summary>
	/// <value><c>true</c> if [show doors]; otherwise, <c>false</c>.</value>
	public bool ShowLayerDoors { get; set; }

	/// <summary>
	/// Gets or sets the face cover stroke color.
	/// </summary>
	/// <value>The face cover border line color.</value>
	public Color FaceCoverStrokeColor { get; set; } = Color.FromArgb(0xff, Color.GreenYellow);

	/// <summary>
	/// Gets or sets a value indicating whether to [show face caps].
	/// </summary>
	/// <value><c>true</c> if [show face caps]; otherwise, <c>false</c>.</value>
	public bool ShowFaceCaps { get; set; } = true;

	/// <summary>
	///  Gets or sets a value indicating whether to [draw rough opening dimension].
	/// </summary>
	/// <value><c>true</c> if [draw rough opening dimension]; otherwise, <c>false</c>.</value>
	public bool DrawRoughOpeningDimension { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for rough opening dimension.
	/// </summary>
	/// <value>The dimension text for rough opening dimension.</value>
	public string DimensionTextRoughOpening { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for wall jamb dimensions.
	/// </summary>
	/// <value>The dimension text for wall jamb dimensions.</value>
	public string DimensionTextWallJamb { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for door jamb dimensions.
	/// </summary>
	/// <value>The dimension text for door jamb dimensions.</value>
	public string DimensionTextDoorJamb { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for frame dimensions.
	/// </summary>
	/// <value>The dimension text for frame dimensions.</value>
	public string DimensionTextFrame { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for daylight opening dimensions.
	/// </summary>
	/// <value>The dimension text for daylight opening dimensions.</value>
	public string DimensionTextDaylightOpening { get; set; }

	/// <summary>
	/// Gets or sets the dimension text for entrance dimensions.
	/// </summary>
	/// <value>The dimension text for entrance dimensions.</value>
	public string DimensionTextEntrance { get; set; }

	/// <summary>
	/// Gets or sets the dimension text horizontals from finish floor.
	/// </summary>
	/// <value>
	/// The dimension text horizontals from finish floor.
	/// </value>
	public string DimensionTextHorizontalsFromFinishFloor { get; set; }
	/// <summary>
	/// Gets or sets a value indicating whether [draw horizontal positions from FinishFloor].
	/// </summary>
	/// <value>
	///   <c>true</c> if [draw horizontal positions from FinishFloor]; otherwise, <c>false</c>.
	/// </value>
	public bool DrawHorizontalPositionsFromFinishFloor { get; set; }
        
	/// <summary>
	/// Gets or sets a value indicating whether [only show glass info for assigned glass].
	/// </summary>
	/// <value>
	///   <c>true</c> if [only show glass info for assigned glass]; otherwise, <c>false</c>.
	/// </value>
	public bool OnlyShowGlassInfoForAssignedGlass { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show job name].
	/// </summary>
	/// <value><c>true</c> if [show job name]; otherwise, <c>false</c>.</value>
	public bool ShowJobName { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show elevation code].
	/// </summary>
	/// <value><c>true</c> if [show elevation code]; otherwise, <c>false</c>.</value>
	public bool ShowElevationCode { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show sort number].
	/// </summary>
	/// <value><c>true</c> if [show sort number]; otherwise, <c>false</c>.</value>
	public bool ShowSortNumber { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show elevation name].
	/// </summary>
	/// <value><c>true</c> if [show elevation name]; otherwise, <c>false</c>.</value>
	public bool ShowElevationName { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show elevation quantity].
	/// </summary>
	/// <value><c>true</c> if [show elevation quantity]; otherwise, <c>false</c>.</value>
	public bool ShowElevationQuantity { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show framing system].
	/// </summary>
	/// <value><c>true</c> if [show framing system]; otherwise, <c>false</c>.</value>
	public bool ShowFramingSystem { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show finish].
	/// </summary>
	/// <value><c>true</c> if [show finish]; otherwise, <c>false</c>.</value>
	public bool ShowFinish { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [show current date].
	/// </summary>
	/// <value><c>true</c> if [show current date]; otherwise, <c>false</c>.</value>
	public bool ShowCurrentDate { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether this instance has a custom elevation description.
	/// </summary>
	/// <value>
	///   <c>true</c> if this instance has a custom elevation description; otherwise, <c>false</c>.
	/// </value>
	public bool UseCustomElevationDescriptionFormat { get; set; }

	/// <summary>
	/// Gets or sets a the elevation description format.
	/// </summary>
	/// <value>The elevation description format.</value>
	public string ElevationDescriptionFormat { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether to [round last panel].
	/// </summary>
	/// <value><c>true</c> if [round last panel]; otherwise, <c>false</c>.</value>
	public bool RoundLastPanel { get; set; }

	/// <summary>
	///  Gets or sets a value indicating whether to [horizontal glass stops run full length].
	/// </summary>
	/// <value><c>true</c> if [horizontal glass stops run full length]; otherwise, <c>false</c>.</value>
	public bool HorizontalGlassStopsRunFullLength { get; set; }

	/// <summary>
	/// Gets or sets the decimal precision.
	/// </summary>
	/// <value>The decimal precision.</value>
	public int DecimalPrecision { get; set; }

	/// <summary>
	/// Gets or sets the type of the dimension arrow.
	/// </summary>
	/// <value>The type of the dimension arrow.</value>
	public int DimensionArrowType { get; set; }

	/// <summary>
	/// Gets or sets the glass hatch pattern.
	/// </summary>
	/// <value>The glass hatch pattern.</value>
	public int GlassHatchPattern { get; set; }

	/// <summary>
	/// Clones this instance.
	/// </summary>
	public DrawingSettings Clone() => (DrawingSettings)this.MemberwiseClone();
}
