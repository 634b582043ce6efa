/*
 * Supplies the option lists for dropdowns, where each item pairs the text shown to the user with
 * the value the dropdown stores when that item is picked. Fixed lists live in private static
 * fields and are handed out through static getters that copy them with ToList, so a caller can add
 * to or remove from its list without touching the shared list or other callers' lists. Lists of
 * plain labels use the text itself as the value, while the door hardware lists store model values
 * such as Hand.Left. Glass types and assembly types are built from model data on each call instead
 * of from a stored list. The order of items in each list is the order shown in the dropdown.
 */
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;

namespace FendeVio.CommonModels
{
    // Generic Class that has 2 propertyes 
    // DisplayText: For Dropdown Display
    // Value: that the dropdown actually sets the selected item to.
    public class DropdownItem
    {
        /// <summary>
        /// Value is set to the same string as DisplayText, so picking such an item yields its
        /// label, e.g. "Inside" from GlazingMethods.
        /// </summary>
        public DropdownItem(string displayText)
        {
            DisplayText = displayText;
            Value = displayText;
        }

        /// <summary>
        /// Used where the stored value differs from the label, e.g. DoorFrameType.Subframe shown as
        /// "Subframe".
        /// </summary>
        public DropdownItem(object value, string displayText)
        {
            DisplayText = displayText;
            Value = value;
        }

        /// <summary>
        /// Both properties have public setters, and the getters below put the shared item instances
        /// into a new list, so changing one item's text or value shows up in every later call.
        /// </summary>
        public string DisplayText { get; set; }
        public object Value { get; set; }

        private static List<DropdownItem> GlazingMethods = new List<DropdownItem>()
        {
            new DropdownItem("Other"),
            new DropdownItem("Inside"),
            new DropdownItem("Outside"),
        };

        // Used for Framing System
        private static List<DropdownItem> FramingSystemTypes = new List<DropdownItem>()
        {
            new DropdownItem("Screw Spline"),
            new DropdownItem("Shear Block"),
            new DropdownItem("Can/Stick"),
            new DropdownItem("Mixed"),
            new DropdownItem("Other"),
        };

        // Used for Framing System Category
        private static List<DropdownItem> FramingSystemCategories = new List<DropdownItem>()
        {
            new DropdownItem("Storefront"),
            new DropdownItem("Curtain Wall"),
            new DropdownItem("Window Wall"),
            new DropdownItem("Impact"),
            new DropdownItem("Other"),
            new DropdownItem("Blast"),
        };

        /// <summary>
        /// This field's name hides the model type of the same name inside this class, which is why
        /// GetPredefinedGlassTypes has to spell out FendeVio.Models.GlassTypes.
        /// </summary>
        private static List<DropdownItem> GlassTypes = new List<DropdownItem>()
        {
            new DropdownItem("Tempered"),
            new DropdownItem("Annealed"),
            new DropdownItem("Miscellaneous"),
            new DropdownItem("Spandrel"),
            new DropdownItem("Laminated")
        };

        /// <summary>
        /// The codes are strings, so the selected value is "1" to "4" as text, not a number.
        /// </summary>
        private static List<DropdownItem> LaborCodes = new List<DropdownItem>()
        {
            new DropdownItem("1"),
            new DropdownItem("2"),
            new DropdownItem("3"),
            new DropdownItem("4")
        };

        private static List<DropdownItem> GlassCategories = new List<DropdownItem>()
        {
            new DropdownItem("Panel Glass"),
            new DropdownItem("Transom Glass"),
            new DropdownItem("Door Glass")
        };

        /// <summary>
        /// Handed out by GetHandTypes; each value is a Hand member and the label is its plain name.
        /// </summary>
        private static List<DropdownItem> Hinges = new List<DropdownItem>()
        {
            new DropdownItem(Hand.Left, "Left"),
            new DropdownItem(Hand.Right, "Right"),
            new DropdownItem(Hand.Pair, "Pair"),
            new DropdownItem(Hand.Other, "Other"),
        };

        private static List<DropdownItem> SwingDirections = new List<DropdownItem>()
        {
            new DropdownItem(Swing.Out, "Out"),
            new DropdownItem(Swing.In, "In"),
            new DropdownItem(Swing.Both, "Both"),
        };

        /// <summary>
        /// Labels describe each frame style for the user and differ from the member names, e.g.
        /// FrameWithTransomHeader shows as "Transom (w/ Transom Header)".
        /// </summary>
        private static List<DropdownItem> DoorStyles = new List<DropdownItem>()
        {
            new DropdownItem(DoorFrameType.FrameWithoutTransom, "Up & Over (No Transom)"),
            new DropdownItem(DoorFrameType.FrameWithoutTransomHeader, "H Frame (w/o Transom Header)"),
            new DropdownItem(DoorFrameType.FrameWithTransomHeader, "Transom (w/ Transom Header)"),
            new DropdownItem(DoorFrameType.Subframe, "Subframe"),
        };

        private static List<DropdownItem> PivotTypes = new List<DropdownItem>()
        {
            new DropdownItem(Pivot.Offset, "Offset"),
            new DropdownItem(Pivot.Center, "Center"),
            new DropdownItem(Pivot.ButtHung, "Butt Hung"),
            new DropdownItem(Pivot.Other, "Other"),
        };

        /// <summary>
        /// PanicType.Mortised is labelled "Mortise Lock", not by its member name.
        /// </summary>
        private static List<DropdownItem> PanicTypes = new List<DropdownItem>()
        {
            new DropdownItem(PanicType.None, "None"),
            new DropdownItem(PanicType.RimStrike, "Rim Strike"),
            new DropdownItem(PanicType.SurfaceVerticalRod, "Surface Vertical Rod"),
            new DropdownItem(PanicType.ConcealedVerticalRod, "Concealed Vertical Rod"),
            new DropdownItem(PanicType.Mortised, "Mortise Lock"),
        };

        private static List<DropdownItem> ClosureTypes = new List<DropdownItem>()
        {
            new DropdownItem(ClosureType.OverheadSurfaceMount, "Surface Mount"),
            new DropdownItem(ClosureType.OverheadConcealed, "Overhead Concealed"),
            new DropdownItem(ClosureType.BottomConcealed, "Bottom Concealed"),
            new DropdownItem(ClosureType.Other, "Other"),
        };

        public static IEnumerable<DropdownItem> GetGlazingMethods()
        {
            return GlazingMethods.ToList();
        }

        public static IEnumerable<DropdownItem> GetFramingSystemTypes()
        {
            return FramingSystemTypes.ToList();
        }

        public static IEnumerable<DropdownItem> GetFramingSystemCategories()
        {
            return FramingSystemCategories.ToList();
        }

        public static IEnumerable<DropdownItem> GetPredefinedGlassTypes()
        {
            // Not copied from a stored list: the Select runs each time the result is enumerated,
            // making new items whose value is the glass type's Id and whose label is its
            // GlassTypeName.
            return FendeVio.Models.GlassTypes.GetPredefinedTypes().Select(x => new DropdownItem(x.Id, x.GlassTypeName));
        }

        public static IEnumerable<DropdownItem> GetLaborCodes()
        {
            return LaborCodes.ToList();
        }
            
        public static IEnumerable<DropdownItem> GetSwingDirections()
        {
            return SwingDirections.ToList();
        }

        public static IEnumerable<DropdownItem> GetHandTypes()
        {
            return Hinges.ToList();
        }

        public static IEnumerable<DropdownItem> GetDoorStyles()
        {
            return DoorStyles.ToList();
        }

        public static IEnumerable<DropdownItem> GetPivotTypes()
        {
            return PivotTypes.ToList();
        }

        public static IEnumerable<DropdownItem> GetClosureTypes()
        {
            return ClosureTypes.ToList();
        }

        public static IEnumerable<DropdownItem> GetPanicTypes()
        {
            return PanicTypes.ToList();
        }

        /// <summary>
        /// Every assembly type in declaration order, shown by its name split into words
        /// ("TransomHead" gives "Transom Head").
        /// </summary>
        public static IEnumerable<DropdownItem<FendeVio.Models.Assemblies.AssemblyType>> GetAssemblyTypes()
        {
            // Only a lowercase letter followed by a capital gets a space, so a run of capitals
            // stays joined, e.g. a name like "HVACUnit" would be shown unchanged.
            return System.Enum.GetValues(typeof(FendeVio.Models.Assemblies.AssemblyType)).Cast<FendeVio.Models.Assemblies.AssemblyType>()
                .Select(t => new DropdownItem<FendeVio.Models.Assemblies.AssemblyType>(t, System.Text.RegularExpressions.Regex.Replace(t.ToString(), "([a-z])([A-Z])", "$1 $2")))
                .ToList();
        }
    }
}
