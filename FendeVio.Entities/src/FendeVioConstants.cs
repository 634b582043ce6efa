/*
 * Holds the constant values shared by layout, component and part code: layout command keywords
 * grouped by how many values each command carries, integer component type codes, part and cut type
 * labels, vertical interrupt and panel match codes, and glass direction, precision, door frame
 * style, line position and arrow type values. The class has only const members, so it keeps no
 * state and needs no instance. ElevationSettings takes PRECISION_SIXTEENTH from it as its default.
 * C# copies const values into each compiled caller, so a changed value here reaches another
 * assembly only after that assembly is rebuilt.
 */
using System;

namespace FendeVio.Entities
{
    /// <summary>
    /// Contains constant values.
    /// </summary>
    public class FendeVioConstants
    {
        /// <summary>
        /// Unlike the codes below, this is a length typed as float. Mixing it with double lengths
        /// widens it exactly, but storing a double result back into a float needs an explicit cast.
        /// </summary>
        public const float DEFAULT_STOCK_LENGTH = 288;
        //Layout Commands (String values)


        //boolean COMMANDS...
        public const string ELEVATION_COMMAND_BULKHEAD = "bulkhead";//bulkhead.
        public const string ELEVATION_COMMAND_CENTERLINE = "centerline";//use the width-sight centerline to centre panels horizontally, instead of centering lites or stops
        public const string ELEVATION_COMMAND_ALTERNATE_VERTICAL = "altvert"; //Allows each panel to be either EqualJoint (black padded) Or InteriorJoint (vinyl padded), as needed to make all joints close.
        public const string ELEVATION_COMMAND_SHORTEN = "shorten";
        public const string ELEVATION_COMMAND_RAKE = "raketop";
        public const string ELEVATION_COMMAND_CASCADE = "cascade";
        public const string ELEVATION_COMMAND_MITER = "miter";
        public const string ELEVATION_COMMAND_FIXED_WIDTH = "unequal";


        //three value COMMANDS...
        public const string ELEVATION_COMMAND_DOOR_FRAME = "doorframe";
        public const string ELEVATION_COMMAND_WINDOW = "window";
        public const string ELEVATION_COMMAND_EQUALY_SPACED_HORIZONTALS = "horizeq";

        //six value COMMANDS...
        public const string ELEVATION_COMMAND_HORIZONTAL = "horizht";


        //seven value COMMANDS...
        public const string ELEVATION_COMMAND_SPLIT = "Split";//valueSplitPanelIndex;t|bulkhead;t
        public const string ELEVATION_COMMAND_GLASS_STOP = "glastop";//valueTopGlassStopHeight;t|valueBottomGlassStopHeight;t
        public const string ELEVATION_COMMAND_ADAPTER = "Adapter";//valueAtIndex;t|index;t

        // "archtop"  ==  valArch;t|l|w|c|valTopOffset;t|valBottomOffset & valPanelIndex
        public const string ELEVATION_COMMAND_ARCH = "archtop";

        public const string ELEVATION_COMMAND_EXCLUDE = "exclude";

        /// <summary>
        /// VERTICAL_INTERRUPTS_SILL and VERTICAL_INTERRUPTS_HEAD share the value "Cut". Once stored
        /// as text the two compare equal, and only the surrounding code can keep them apart.
        /// </summary>
        public const string VERTICAL_INTERRUPTS_RECEPTOR = "All";
        public const string VERTICAL_INTERRUPTS_SILL = "Cut";
        public const string VERTICAL_INTERRUPTS_HEAD = "Cut";
        public const string VERTICAL_INTERRUPTS_NONE = "Att";

        /// <summary>
        /// These three-letter codes reuse "Int", which is also the value of CONTINUE_LINE, so a
        /// string read back as "Int" equals both constants.
        /// </summary>
        public const string MATCHES_RIGHT_PANEL = "Out";//out = Out
        public const string MATCHES_LEFT_PANEL = "Int";//int = In
        public const string MATCHES_BOTH_PANELS = "Eql";//eql= Eql


        /// <summary>
        /// Zero means both directions, so an int field that was never assigned equals
        /// GLASS_DIRECTION_TOP_AND_BOTTOM rather than a single side.
        /// </summary>
        public const int GLASS_DIRECTION_TOP_AND_BOTTOM = 0;
        public const int GLASS_DIRECTION_TOP = 1;
        public const int GLASS_DIRECTION_BOTTOM = 2;

        /// <summary>
        /// Component codes start at 1 and run without gaps up to 37, and no code here is 0, so an
        /// int left at its default matches none of them. After 37 the numbering jumps, so the codes
        /// are not contiguous and cannot serve as dense array indexes.
        /// </summary>
        public const int COMPONENT_HEAD = 1;
        public const int COMPONENT_SILL = 2;
        public const int COMPONENT_HORIZONTAL = 3;
        public const int COMPONENT_VERTICAL = 4;
        public const int COMPONENT_LEFT_JAMB = 5;
        public const int COMPONENT_RIGHT_JAMB = 6;
        public const int COMPONENT_HEAD_FACE_COVER = 7;
        public const int COMPONENT_HEAD_RECEPTOR = 8;
        public const int COMPONENT_SILL_FACE_COVER = 9;
        public const int COMPONENT_SILL_RECEPTOR = 10;
        public const int COMPONENT_HORIZONTAL_FACE_COVER = 11;
        public const int COMPONENT_GLAZING_ADAPTER = 12;
        public const int COMPONENT_HORIZONTAL_STOPS = 13;
        public const int COMPONENT_VERTICAL_STOPS = 14;
        public const int COMPONENT_HEAD_VINYL = 15;
        public const int COMPONENT_SILL_VINYL = 16;
        public const int COMPONENT_HORIZONTAL_VINYL = 17;
        public const int COMPONENT_VERTICAL_VINYL = 18;
        public const int COMPONENT_LEFT_WALL_JAMB_VINYL = 19;
        public const int COMPONENT_RIGHT_WALL_JAMB_VINYL = 20;
        public const int COMPONENT_HORIZONTAL_FACE_COVER_VINYL = 21;
        public const int COMPONENT_LEFT_DOOR_JAMB_VINYL = 22;
        public const int COMPONENT_RIGHT_DOOR_JAMB_VINYL = 23;
        public const int COMPONENT_GLAZING_VINYL = 24;
        public const int COMPONENT_PERIMETER_VINYL = 25;
        public const int COMPONENT_PER_ELEVATION = 26;
        public const int COMPONENT_PER_HEAD = 27;
        public const int COMPONENT_PER_SILL = 28;
        public const int COMPONENT_PER_HORIZONTAL = 29;
        public const int COMPONENT_PER_VERTICAL = 30;
        public const int COMPONENT_PER_LEFT_WALL_JAMB = 31;
        public const int COMPONENT_PER_RIGHT_WALL_JAMB = 32;
        public const int COMPONENT_PER_HEAD_RECEPTOR = 33;
        public const int COMPONENT_PER_SILL_RECEPTOR = 34;
        public const int COMPONENT_PER_LITE = 35;
        public const int COMPONENT_PER_LITE_AT_HEAD = 36;
        public const int COMPONENT_PER_LITE_AT_SILL = 37;

        public const int COMPONENT_PER_JOINT = 40;//This is the "Per Panel Joint. Note also that there is a "Split" command that allows a panel joint to be located at something other than the center of a glass panel. 

        public const int COMPONENT_PER_LINEAL_AMOUNT = 41;//To add an ADDITIONAL COMPONENT/PART of some type (some other sealant for example), that needs to be based on lineal measure. 

        public const int COMPONENT_PER_ENTRANCE = 42;//this one looks like it was intended to give a count of how many doors there are in the whole elevation.

        /// <summary>
        /// These four are marked obsolete, so referencing them raises a compiler warning. Their
        /// values 45, 48, 49 and 50 are still distinct from every other component code in this
        /// class.
        /// </summary>
        [Obsolete]
        public const int COMPONENT_PER_HORIZONTAL_AT_VERTICAL = 45;
        [Obsolete]
        public const int COMPONENT_PER_HORIZONTAL_AT_DOOR_JAMB = 48;
        [Obsolete]
        public const int COMPONENT_PER_HEAD_AT_DOOR_JAMB = 49;
        [Obsolete]
        public const int COMPONENT_PER_SILL_AT_DOOR_JAMB = 50;

        /// <summary>
        /// Door codes run from 74 to 90, then from 93 to 109, then from 112 to 117. Every value
        /// from here to the end of the component list differs from each earlier component code.
        /// </summary>
        public const int COMPONENT_DOOR_FRAME_PACKAGE = 74;  //Custom Door Frame Shapes
        public const int COMPONENT_DOOR_LEAF_PACKAGE = 75; //Custom Door
        public const int COMPONENT_PER_LEFT_DOOR_JAMB = 76;
        public const int COMPONENT_PER_RIGHT_DOOR_JAMB = 77;
        public const int COMPONENT_PER_DOOR_HEAD = 78;
        public const int COMPONENT_PER_DOOR_THRESHOLD = 79;
        public const int COMPONENT_PER_DOOR_FRAME = 80;
        public const int COMPONENT_LEFT_DOOR_JAMB = 81;
        public const int COMPONENT_LEFT_DOOR_JAMB_FILLER = 82;
        public const int COMPONENT_LEFT_DOOR_STOP = 83;
        public const int COMPONENT_RIGHT_DOOR_JAMB = 84;
        public const int COMPONENT_RIGHT_DOOR_JAMB_FILLER = 85;
        public const int COMPONENT_RIGHT_DOOR_STOP = 86;
        public const int COMPONENT_DOOR_FRAME_HEADER = 87;
        public const int COMPONENT_DOOR_FRAME_HEAD_STOP = 88;
        public const int COMPONENT_DOOR_FRAME_TRANSOM_HEADER = 89;
        public const int COMPONENT_DOOR_FRAME_VERTICAL_TRANSOM_STOPS = 90;
        public const int COMPONENT_DOOR_FRAME_HORIZONTAL_TRANSOM_STOPS = 93;
        public const int COMPONENT_DOOR_FRAME_THRESHOLD = 94;
        public const int COMPONENT_PER_DOOR_ENTRANCE = 95;
        public const int COMPONENT_PER_DOOR_LEAF = 96;
        public const int COMPONENT_PER_DOOR_LITE = 97;
        public const int COMPONENT_DOOR_GLAZING_GASKET = 98;
        public const int COMPONENT_DOOR_TOP_RAIL = 99;
        public const int COMPONENT_DOOR_BOTTOM_RAIL = 100;
        public const int COMPONENT_DOOR_HINGE_STILE = 101;
        public const int COMPONENT_DOOR_LOCK_RAIL = 102;
        public const int COMPONENT_DOOR_MID_RAIL = 103;

        /// <summary>
        /// COMPONENT_HORIZONTAL2 to 4 are numbered after the door codes rather than next to
        /// COMPONENT_HORIZONTAL (3). Sorting or ranging over the codes therefore does not keep the
        /// horizontals together.
        /// </summary>
        public const int COMPONENT_HORIZONTAL2 = 104;
        public const int COMPONENT_HORIZONTAL3 = 105;
        public const int COMPONENT_HORIZONTAL4 = 106;


        public const int COMPONENT_DOOR_GLASS_STOP = 107;
        public const int COMPONENT_PER_WALL_JAMB_SPLICE = 108;
        public const int COMPONENT_PER_INTERMEDIATE_VERTICAL_SPLICE = 109;
        public const int COMPONENT_MEETING_RAIL = 112;
        public const int COMPONENT_PER_HORIZONTAL_2 = 113;
        public const int COMPONENT_PER_HORZONTAL_3_4 = 114;

        public const int COMPONENT_WEATHER_STRIPPING = 115;
        public const int COMPONENT_LEFT_DOOR_JAMB_FLAT_FILLER = 116;
        public const int COMPONENT_RIGHT_DOOR_JAMB_FLAT_FILLER = 117;


       
        /// <summary>
        /// Part type labels are text with spaces and mixed case, and an exact comparison keeps
        /// those details, so "Horizontal 2" does not equal "Horizontal2" or "horizontal 2".
        /// </summary>
        public const string PART_TYPE_VERTICAL = "Vertical";
        public const string PART_TYPE_LEFT_WALL_JAMB = "WJamb Left";//leftjamb;r
        public const string PART_TYPE_RIGHT_WALL_JAMB = "WJamb Right";
        public const string PART_TYPE_HORIZONTAL = "Horizontal";//horiz_;l
        public const string PART_TYPE_HORIZONTAL2 = "Horizontal 2";
        public const string PART_TYPE_HORIZONTAL3 = "Horizontal 3";
        public const string PART_TYPE_HORIZONTAL4 = "Horizontal 4";
        public const string PART_TYPE_HEAD_RECEPTOR = "SubHead";
        public const string PART_TYPE_SILL_RECEPTOR = "SubSill";//SubSill;l
        public const string PART_TYPE_SILL = "Sill";//Sill
        public const string PART_TYPE_HEAD = "Head";//Head
        public const string PART_TYPE_ARCH = "Arch";
        public const string PART_TYPE_SPLIT = "Split";
        public const string PART_TYPE_SILL_COVER = "SillCover";
        public const string PART_TYPE_HEAD_COVER = "HeadCover";
        public const string PART_TYPE_HORIZONTAL_COVER = "HorizCover";
        public const string PART_TYPE_PANEL_GLASS = "panel glass";//panel
        public const string PART_TYPE_WINDOW_GLASS = "wind glass";
        public const string PART_TYPE_TRANSOM_GLASS = "transom glass";//transom
        public const string PART_TYPE_ARCH_GLASS = "arch glass";
        /// <summary>
        /// Cut type labels name some of the same pieces as part types with different text. For
        /// example, "Head Receptor" here stands against "SubHead" in PART_TYPE_HEAD_RECEPTOR, and
        /// "Left Wjamb" against "WJamb Left", so the two label sets cannot be swapped for one
        /// another.
        /// </summary>
        public const string CUT_TYPE_HEAD_RECEPTOR = "Head Receptor";//Head Receptor;L
        public const string CUT_TYPE_SILL_RECEPTOR = "Sill Receptor";//Sill Receptor;r
        public const string CUT_TYPE_LEFT_WALL_JAMB = "Left Wjamb";//Left Wjamb;c Enum "leftjamb"
        public const string CUT_TYPE_RIGHT_WALL_JAMB = "Right Wjamb";//Right Wjamb;C Enum "rightjamb"

        public const short DOOR_FRAME_IS_A_SUBFRAME = 1;
        /// <summary>
        /// Both precision codes are negative and neither is 0, so a short left at its default
        /// matches neither precision constant.
        /// </summary>
        public const short PRECISION_SIXTEENTH = -4;
        public const short PRECISION_THIRTYSECOND = -5;


        /// <summary>
        /// Each door part label here is distinct from every other PART_TYPE value; "Door Head" and
        /// "Door Frame Head" differ only by the word Frame.
        /// </summary>
        public const string PART_TYPE_LEFT_DOOR_JAMB = "DoorJambL";//"DoorJambL";r
        public const string PART_TYPE_RIGHT_DOOR_JAMB = "DoorJambR";//"DoorJambR";l
        public const string PART_TYPE_DOOR_HEAD = "Door Head";//"Door Head";c
        public const string PART_TYPE_DOOR_TOP_RAIL = "Door Top Rail";//"Door Top Rail";c
        public const string PART_TYPE_DOOR_MID_RAIL = "Door Mid Rail";//"Door Mid Rail";c
        public const string PART_TYPE_DOOR_BOTTOM_RAIL = "Door Bottom Rail";//"Door Bottom Rail;c
        public const string PART_TYPE_DOOR_LOCK_STILE = "Door Lock Stile";//"Door Lock Stile";c
        public const string PART_TYPE_DOOR_HINGE_STILE = "Door Hinge Stile";//"Door Hinge Stile";c
        public const string PART_TYPE_DOOR_MEETING_STILE = "Door Meeting Stile";//"Door Meeting Stile";c
        public const string PART_TYPE_DOOR_FRAME_HEADER = "Door Frame Head";//"Door Frame Head";c
        public const string PART_TYPE_DOOR_HORIZONTAL_GLASS_STOP = "Door Horizontal Glass Stop";//"Door Horizontal Glass Stop";c
        public const string PART_TYPE_DOOR_VERTICAL_GLASS_STOP = "Door Vertical Glass Stop";//"Door Vertical Glass Stop";c

        /// <summary>
        /// These style labels contain spaces, parentheses and a slash, so they match only as whole,
        /// exact strings.
        /// </summary>
        public const string DOOR_FRAME_STYLE_H = "H Type(w/o Transom Header)";//"H Type(w/o Transom Header)";
        public const string DOOR_FRAME_STYLE_TRANSOM = "Transom(w/ Transom Header)";

        /// <summary>
        /// The three markers differ from each other, and only CONTINUE_LINE repeats a value used
        /// elsewhere in this class.
        /// </summary>
        public const string BEGINNING_OF_LINE = "Lft";
        public const string CONTINUE_LINE = "Int";
        public const string END_OF_LINE = "Rht";


        /// <summary>
        /// As with glass direction, 0 is ARROW_TYPE_TICK, so an int field that was never assigned
        /// reads as a tick.
        /// </summary>
        public const int ARROW_TYPE_TICK = 0;
        public const int ARROW_TYPE_ARROW = 1;



    }//FendeVioConstants
}
