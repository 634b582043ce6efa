using System;

namespace FendeVio.Models
{
    /// <summary>
    /// Shared keys for settings, layers, patterns and ribbon tabs. The string values are stored in
    /// saved settings and drawings, so changing one breaks matching against data that already
    /// exists.
    /// </summary>
    public class FendeVioConstants
    {
        /// <summary>
        /// Arrow style codes for dimensions; only 0 and 1 are defined.
        /// </summary>
        public const int ARROW_TYPE_TICK = 0;
        public const int ARROW_TYPE_ARROW = 1;
        /// <summary>
        /// Setting key whose stored value is either FRACTION or DECIMAL.
        /// </summary>
        public const string FRACTION_SETTING = "fractionSetting";
        public const string FRACTION = "Fraction";
        public const string DECIMAL = "Decimal";
        /// <summary>
        /// Setting key for how elevation codes are generated or shown.
        /// </summary>
        public const string ELEVATION_CODE_SETTING = "elevationCodeSetting";
        /// <summary>
        /// Only these two constants are marked obsolete; references to them raise compiler
        /// warnings.
        /// </summary>
        [Obsolete("Probably not going to be used after new rake code")]
        public const string HEAD_HORIZONTAL = "HeadHorizontal";
        [Obsolete("Probably not going to be used after new rake code")]
        public const string SILL_HORIZONTAL = "SillHorizontal";

        /// <summary>
        /// setting key for the toggle state of the Exclusion Tools ribbon tab
        /// </summary>
        public const string EXCLUDE_REGION = "ExcludeToolTabRegion";

        /// <summary>
        /// value for the Vertical setting stored in LaborRate SizeType column
        /// </summary> 
        public const string VERTICAL = "Vertical";

        /// <summary>
        /// value for the Horizontal setting stored in LaborRate SizeType column
        /// </summary>
        public const string HORIZONTAL = "Horizontal";

        /// <summary>
        /// value for the Receptor setting stored in LaborRate SizeType column
        /// </summary>
        public const string RECEPTOR = "Receptor";

        /// <summary>
        /// Line type names. These keep their values so lines drawn earlier still resolve to the
        /// same pattern.
        /// </summary>
        public const string LINE_TYPE_DASH = "Dash";
        public const string LINE_TYPE_SHORT_DASH = "ShortDash";
        /// <summary>
        /// Unlike its neighbours, this name has no LINE_TYPE_ prefix, but it belongs to the same
        /// group of line type names.
        /// </summary>
        public const string LONG_DASH = "LongDash";
        public const string SSG_DASH = "SSGDash";

        /// <summary>
        /// Text used as a label or identifier for the print action; matching it elsewhere depends
        /// on the exact spelling and spacing.
        /// </summary>
        public const string PRINT_ELEVATIONS = "Print elevations";
        /// <summary>
        /// Shared key string; lookups compare it as an exact, case-sensitive match.
        /// </summary>
        public const string REQUEST = "request";

        /// <summary>
        /// An arbitrary named value to differentiate elevations used for
        /// assemblies from the other elevation relationships, and
        /// when it was discovered that some required such unique notation
        /// implement this notation as a constant
        /// </summary>
        public const string ASSEMBLY = "Assembly";

        /// <summary>
        /// setting key for the tooltips of the Assembly Tab region
        /// </summary>
        public const string ASSEMBLY_TOOLTAB_REGION = "AssemblyToolTabRegion";

        /// <summary>
        /// setting key for the sort column of Stock table for FS.
        /// </summary>
        public const string FS_SORT_COLUMN = "FSSortColumn";

        /// <summary>
        /// setting key for the sort column value of Stock table for FS.
        /// </summary>
        public const string FS_SORT_VALUE = "FSSortValue";

        /// <summary>
        /// setting key for the sort column of Stock table for Glass.
        /// </summary>
        public const string GLASS_SORT_COLUMN = "GlassSortColumn";

        /// <summary>
        /// setting key for the sort column value of Stock table for Glass.
        /// </summary>
        public const string GLASS_SORT_VALUE = "GlassSortValue";

        /// <summary>
        /// setting key for the sort column of the Stock list table.
        /// </summary>
        public const string STOCK_LIST_SORT_COLUMN = "StockListSortColumn";

        /// <summary>
        /// setting key for the sort value of the Stock list table.
        /// </summary>
        public const string STOCK_LIST_SORT_VALUE = "StockSortValue";


        /// <summary>
        /// Name for Stop Layer
        /// </summary>
        public const string LAYER_STOP = "WBP_Stop";

        /// <summary>
        /// Name for Adaptor Layer
        /// </summary>
        public const string LAYER_ADAPTOR = "WBP_Adaptor";


        /// <summary>
        /// Name for BackMember Layer
        /// </summary>
        public const string LAYER_BACK_MEMBER = "WBP_BackMember";


        /// <summary>
        /// Name for PressurePlate Layer
        /// </summary>
        public const string LAYER_PRESSURE_PLATE = "WBP_PressurePlates";

        /// <summary>
        /// Name for FaceCovers layer
        /// </summary>
        public const string LAYER_FACE_COVERS = "WBP_FaceCovers";

        /// <summary>
        /// Name for receptors layer
        /// </summary>
        public const string LAYER_RECEPTORS = "WBP_Receptors";

        /// <summary>
        /// Name for the frame line of a window layer
        /// </summary>
        public const string LAYER_OPERABLE_WINDOW_FRAME = "WBP_OperableWindow";

        /// <summary>
        /// Name for the swing line of a window layer
        /// </summary>
        public const string LAYER_OPERABLE_WINDOW_SWING = "WBP_OperableWindowSwing";

        /// <summary>
        /// Name for the glass in a window layer
        /// </summary>
        public const string LAYER_OPERABLE_WINDOW_GLASS = "WBP_OperableWindowGlass";

        /// <summary>
        /// Name for concealed frame
        /// </summary>
        public const string LAYER_CONSEALED_FRAME = "WBP_HiddenFragments";

        /// <summary>
        /// All drawing layer names share the WBP_ prefix, which sets them apart from layers that
        /// come from imported drawings.
        /// </summary>
        public const string LAYER_GLASS_REFLECTIONS = "WBP_GlassReflection";

        /// <summary>
        /// Layer holding the main frame geometry.
        /// </summary>
        public const string LAYER_FRAME = "WBP_Frame";

        /// <summary>
        /// Layer holding dimension entities.
        /// </summary>
        public const string LAYER_DIMENSIONS = "WBP_Dimensions";

        /// <summary>
        /// The glass layer name
        /// </summary>
        public const string LAYER_GLASS = "WBP_Glass";

        /// <summary>
        /// The layer name for assigned glass
        /// </summary>
        public const string LAYER_ASSIGNED_GLASS = "WBP_AssignedGlass";

        /// <summary>
        /// The layer name for assigned glass labels
        /// </summary>
        public const string LAYER_GLASS_LABEL_TYPES = "WBP_AssignedGlassLabels";

        /// <summary>
        /// The layer name for glass dimension labels
        /// </summary>
        public const string LAYER_GLASS_LABEL_DIMENSIONS = "WBP_GlassDimensions";

        /// <summary>
        /// The layer name for glass location labels
        /// </summary>
        public const string LAYER_GLASS_LABEL_LOCATIONS = "WBP_GlassLocations";

        /// <summary>
        /// The layer name for panel number tags
        /// </summary>
        public const string LAYER_PANEL_NUMBERS = "WBP_PanelNumbers";

        /// <summary>
        /// Layer for door geometry; the swing lines sit on a separate layer so they can be hidden
        /// on their own.
        /// </summary>
        public const string LAYER_DOORS = "WBP_Door";

        /// <summary>
        /// Kept separate from LAYER_DOORS so swing arcs can be toggled without touching the door
        /// outline.
        /// </summary>
        public const string LAYER_DOOR_SWING = "WBP_DoorSwing";

        /// <summary>
        /// Layer for elevation description text.
        /// </summary>
        public const string LAYER_ELEVATION_DESCRIPTION = "WBP_ElevationDescription";

        /// <summary>
        /// Layer for caulk lines.
        /// </summary>
        public const string LAYER_CAULK = "WBP_Caulk";

        /// <summary>
        /// Layer for note annotations.
        /// </summary>
        public const string LAYER_NOTE = "WBP_Note";

        /// <summary>
        /// Name for small cross hatch pattern
        /// </summary>
        public const string CROSSHATCH_SMALL_PATTERN = "CrossHatchSmallPattern";

        /// <summary>
        /// Name for cross hatch pattern
        /// </summary>
        public const string CROSSHATCH_PATTERN = "CrossHatchPattern";

        /// <summary>
        /// Name for dot pattern
        /// </summary>
        public const string DOT_PATTERN = "DotPattern";

        /// <summary>
        /// Name for diagonal pattern
        /// </summary>
        public const string DIAGONAL_PATTERN = "DiagonalPattern";

        /// <summary>
        /// Name for solid pattern
        /// </summary>
        public const string SOLID_PATTERN = "SOLID";

        /// <summary>
        /// Name for solid hack pattern
        /// </summary>
        public const string SOLID_HACK_PATTERN = "SOLID_HACK";

        /// <summary>
        /// all selection behavior
        /// </summary>
        public const string BEHAVIOR_ALL = "All";

        /// <summary>
        /// all row selection behavior.
        /// </summary>
        public const string BEHAVIOR_ALL_ROWS = "All Rows";

        /// <summary>
        /// none selection behavior.
        /// </summary>
        public const string BEHAVIOR_NONE = "None";

        /// <summary>
        /// name for the operable window tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_OPERABLE_WINDOWS = "Operable Windows";

        /// <summary>
        /// name for the annotations tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_ANNOTATIONS = "Annotations";

        /// <summary>
        /// name for the rakes tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_RAKES = "Rakes";

        /// <summary>
        /// name for the merges tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_MERGES = "Merges";

        /// <summary>
        /// name for the Exclusions tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_EXCLUSIONS = "Exclude";

        /// <summary>
        /// name for the labor tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_LABOR = "Labor";

        /// <summary>
        /// name for the glass tool tab in the ribbon
        /// </summary>
        public const string TOOLTAB_GLASS = "Glass";

        /// <summary>
        /// name for the alternate tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_ALTERNATES = "Alternate";

        /// <summary>
        /// name for the splice tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_SPLICES = "Splices";

        /// <summary>
        /// name for the horizontals tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_HORIZONTALS = "Horizontals";

        /// <summary>
        /// name for the entrances tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_ENTRANCES = "Entrances";

        /// <summary>
        /// name for the adjust panels tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_PANELS = "Adjust Panels";

        /// <summary>
        /// name for the elevation tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_ELEVATION = "Elevation";

        /// <summary>
        /// name for the door handle block
        /// </summary>
        public const string DOOR_HANDLE_BLOCK = "WBP_DoorHandleBlock";

        /// <summary>
        /// name for the direction arrow block
        /// </summary>
        public const string DIRECTION_ARROW_BLOCK = "WBP_DirectionArrowBlock";

        /// <summary>
        /// name for the arches tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_ARCHES = "Arches";

        /// <summary>
        /// name for the test tool tab in the ribbon.
        /// </summary>
        public const string TOOLTAB_TEST = "Test";
    }
}
