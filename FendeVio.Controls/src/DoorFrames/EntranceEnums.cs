/*
 * Supplies fixed string option lists for the door frame combo boxes: hinge, swing, pivot, closure,
 * entrance type, bulkhead filler handling, frame style and stile type. Each property builds a new
 * list on every read, so a caller that changes its list does not affect any other caller. Entry
 * order is meaningful because the view model's sample frame takes index 0 of several lists as its
 * default.
 */
using System;
using System.Collections.Generic;
using FendeVio.Controls.Common;

namespace FendeVio.Controls.DoorFrames
{
    public static class EntranceEnums
    {
        /// <summary>
        /// Each list here has four entries ending in "Other", except BulkheadFillerHandlingOptions
        /// and StileTypes.
        /// </summary>
        public static List<ComboBoxStringItem> Hinges
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Pair"),
                    new ComboBoxStringItem("Left"),
                    new ComboBoxStringItem("Right"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        public static List<ComboBoxStringItem> SwingDirections
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Out"),
                    new ComboBoxStringItem("Both Ways"),
                    new ComboBoxStringItem("In"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        public static List<ComboBoxStringItem> PivotTypes
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Offset"),
                    new ComboBoxStringItem("Center"),
                    new ComboBoxStringItem("Butt Hung"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        public static List<ComboBoxStringItem> ClosureTypes
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Surface Mount"),
                    new ComboBoxStringItem("Overhead Concealed"),
                    new ComboBoxStringItem("Bottom Concealed"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        public static List<ComboBoxStringItem> EntranceTypes
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Frame Package"),
                    new ComboBoxStringItem("Entrance Package"),
                    new ComboBoxStringItem("Stock Lengths"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        /// <summary>
        /// The only list with three entries and no "Other" choice.
        /// </summary>
        public static List<ComboBoxStringItem> BulkheadFillerHandlingOptions
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Switch to Flat Filler"),
                    new ComboBoxStringItem("Continue Sidelite Filler"),
                    new ComboBoxStringItem("Do not use Filler")
                };
            }
        }

        /// <summary>
        /// Entries are told apart by whether a transom header is used; the first one is the default
        /// in the sample frame.
        /// </summary>
        public static List<ComboBoxStringItem> FrameStyles
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Transom(w/ Transom Header)"),
                    new ComboBoxStringItem("H Type(w/o Transom Header)"),
                    new ComboBoxStringItem("Up and Over (No Transom)"),
                    new ComboBoxStringItem("Other")
                };
            }
        }

        /// <summary>
        /// Has no "Other" entry; "Custom" comes first, followed by the sizes from narrow to wide.
        /// </summary>
        public static List<ComboBoxStringItem> StileTypes
        {
            get
            {
                return new List<ComboBoxStringItem>
                {
                    new ComboBoxStringItem("Custom"),
                    new ComboBoxStringItem("Narrow"),
                    new ComboBoxStringItem("Medium"),
                    new ComboBoxStringItem("Wide")
                };
            }
        }
    }
}
