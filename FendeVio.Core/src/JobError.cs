/*
 * Holds one reported problem on an elevation as plain data (a code, the error text, the resolution
 * text and a severity), alongside two shared static tables that map codes to message templates
 * and, for some codes, resolution templates. The constructor only stores what it is given and
 * never reads either table, so any lookup or filling of the {0}-style placeholders has to happen
 * before the values reach it. Codes are grouped by where they arise, but severity is not derived
 * from the group and is chosen for each report. ElevationId, Distinction, EntranceId and ExData
 * are assigned after construction when a caller needs them.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendeVio.Core
{
    /// <summary>
    /// One reported problem on an elevation: a code that keys into ErrorMessages and
    /// ResolutionMessages, the text shown to the user, and how serious it is.
    /// </summary>
    public class JobError
    {
       /// <summary>
       /// Stores the four arguments exactly as given, with no checks: null or empty text is kept,
       /// and the code does not have to be a key of ErrorMessages or ResolutionMessages.
       /// ElevationId, Distinction, EntranceId and ExData are not parameters, so they start as null
       /// and stay that way unless the creator sets them. A JobError can therefore exist with text
       /// that does not match its code's template at all, because nothing here compares the two.
       /// </summary>
       public JobError(string code, string errorMessage, string resolution, ErrorSeverity severity)
        {
            // The code is kept verbatim so it can later be matched against the table keys. Those
            // dictionaries use the default string comparer, which is ordinal and case-sensitive,
            // so "e001" or "E001 " would not find the E001 entry. Keys are not all of one shape:
            // most are a letter plus three digits, but DRAWING_GENERATION_FAILED is a whole word.
            Code = code;
            // Error holds finished text, not a template. For E018 and E020 the template is only
            // "{0}", so the whole message comes from the single value used for it. E003's template
            // uses indexes {0} to {6}, with {2} written after {4} and {5}. In .NET composite
            // formatting the index, not the position in the text, selects the value, so seven
            // values are needed in index order. For E001 the generator supplies the start panel
            // and a "Minimum height..." sentence, which fill {0} and {1}.
            Error = errorMessage;
            // Resolution can be an empty string, which by the table's own rule means nothing
            // should be shown. For E025, E034 and E035 the resolution template uses the same
            // placeholder indexes as the message template, so the same values can fill both.
            // Because the setter is private, this constructor is the only place the value is set,
            // and it stays fixed for the object's lifetime.
            Resolution = resolution;
            // Severity is taken from the caller rather than looked up by code. The entrance
            // generator, for example, reports E028 as a Warning and E001, E002, E008 and E010 as
            // Errors. The table's section headings (errors, warnings, info) are only comments and
            // are not enforced.
            Severity = severity;
        }
        /// <summary>
        /// Public setter, so the code can be replaced after construction. Anything that already
        /// formatted Error or Resolution from the old code's templates is not updated, so the
        /// object's text and its code can then disagree.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Not set by the constructor, so it is null until a caller assigns it. It is the only link
        /// from the error back to the elevation it was reported on.
        /// </summary>
        public string ElevationId { get; set; }
        /// <summary>
        /// Public setter: Error can be rewritten after construction, for example to add detail.
        /// Resolution cannot be rewritten from outside, so the two texts can drift apart if only
        /// Error is changed.
        /// </summary>
        public string Error { get; set; }
        /// <summary>
        /// Readable by anyone but writable only inside JobError, which in the code shown means only
        /// the constructor.
        /// </summary>
        public string Resolution { get; private set; }
        /// <summary>
        /// Unlike Resolution, Severity can be changed after creation, so an error created as a
        /// Warning may later be raised or lowered by whoever holds the object.
        /// </summary>
        public ErrorSeverity Severity { get; set; }
        
       // add property for error reporting purposes
        public string Distinction { get; set; }

        /// <summary>
        /// Keyed by error code, and the order of entries does not matter. A duplicate key makes
        /// Dictionary.Add throw while the type initializes, so every code must be unique.
        /// </summary>
        public static Dictionary<string, string> ErrorMessages = new Dictionary<string, string>()
        {
            // Job Labor Errors
            {"L001", "Job Labor configuration is not set. Some labor calculations are incomplete. Go to Job > Edit Job Labor... to set these values." },
            {"L002", "Invalid weight limit per laborer in the Job Labor settings. Some labor calculations are incomplete. Go to Job > Edit Job Labor... to set these values." },
            {"L003", "The weight of 1 or more glass products could not be determined from the real thickness. Some labor calculations are incomplete. Enter the 'Material Thickness' in the glass tab of the editor to fix this." },

            // Glass errors
            { "G001", "A lite of glass references a glass product with ID '{0}' that was not found in the job." },
            
            // Command runner errors
            {"E500", "An error occurred while trying to process the commands for the elevation." },
            {"E501", "An unexpected error occurred while figuring the cuts and counts of parts for the elevation." },
            {"E502", "An unexpected error occurred while figuring the cuts of glass for the elevation." },
            {"DRAWING_GENERATION_FAILED", "An unexpected error occurred while generating the drawing for the elevation." },

            // Command runner validation errors
            {"E001", "Entrance starting at panel {0} could not be added because it is taller than the frame height. {1}" },
            {"E002", "Entrance could not be added. The door frame must be a subframe type when the framing system has pressure plates." },
            {"E003", "Cut(s) for part '{0}' with label(s) '{1}' are longer than the usable stock material ( {3} - ({4} + {5} + {2}) = {6} )." },
            {"E004", "The merge from panel {0} to panel {1} could not be applied because the horizontals have different profiles or are not aligned." },
            {"E006", "The merge from panel {0} to panel {1} could not be applied because at least one of the panels does not exist any more." },
            {"E007", "The merge starting in panel {0} could not be applied because the panel does not have horizontals that match the command any more." },
            {"E005", "The part '{0}' is referenced by component '{1}' but no part information was found in the job parts data." },
            {"E008", "The start or end panel of an entrance is invalid. Start panel {0}, End panel {1}." },
            { "E035", "Entrance in panels ({0})-({1}) could not be added when all panels have a fixed width." },
            { "E009", "A command of type '{0}' references a framing system assembly that no longer exists." },
            { "E010", "Punched Openings W/Transom can only support being of frame type Transom (w/ Transom Header)." },
            { "E011", "The \"Original Width\" ({0}\" was changed to ({1})) because all the panels have a fixed width or Force Equal Width Panels is checked in the elevation tooltab." },
            { "E012", "The \"Original Height\" ({1}) was changed to ({0}\") because all the panels have a fixed height which is less than the \"Original Height\"" },
            { "E013", "Rake could not be added. {0}" },
            { "E014", "A assemblies ({0}) profile ({1}) is less than the reveal ({2}) which indicates that the head cuts length may not be figured properly for rakes." },
            { "E015", "The elevations framing system has continuous head/sill selected and the assemblies ({0}) profile ({1}) - reveal ({2}) is greater than the receptor profile ({3}) which pushes the recessed part of the head/sill beyond the receptor." },
            {"E018", "{0}" },
            {"E020", "{0}" },
            {"E021", "The merge from panel ({0}) to panel ({1}) could not be applied because the horizontal indexes are not consecutive: from horizontal ({2}) to horizontal ({3})" },


            // Job parts sync validation errors
            {"F001", "The part '{0}' is applied to the component '{1}' and is expected to have handling type '{2}' but instead has a handling type of '{3}'. " +
                     "Edit the part definition and change the handling or remove the part from the component of the framing system." },
            {"F002", "A component has assembly parts applied to 'FC' (Face Covers) but 'Has Face Covers' is not checked for the Framing System '{0}'. "
                     +"To resolve, check the 'Has Face Covers' setting in the framing system view or modify the invalid assembly member." },
            {"F003", "A component has assembly parts applied to 'P' (Pressure Plates) but 'Has Pressure Plates' is not checked for the Framing System '{0}'." },


            // Job parts sync validation warnings 
            {"E030", "Caulk joint in a store front system do not usually exceed one inch." },
            {"E032", "The setting (Filler Along Bulkheads) is set to use (Flat Filler) in the door frame ({0}) starting in panel ({1}) but does not have a flat filler assembly to use. "
                     +"You can add one in the components tab of the door frame or instead in the same tab change the setting (Filler Along Bulkheads) to (No Filler) to make this warning go away." },
            {"E036", "The entrance starting in panel ({0}) does not have flat filler configured (the jambs are currently open back). If you meant to use flat filler, you can add filler in the \"Components\" tab of the door frame otherwise you can ignore this warning." },
            { "E037", "The entrance starting in panel ({0}) does not have sidelite/pocket filler configured. It's very likely you are missing extrusion material. You can add filler in the \"Components\" tab of the door frame" },

            // Job parts sync validation info messages
            {"F004", "Multiple Framing Systems on the job share the same Description, \"{0}\"" },

            // Render Plan
            { "E024", "The assembly ({0})'s profile is 0. In order to generate the drawing the ({1}) profile: ({2}) was used." },
            {"E025", "An assembly of type ({0}) was not found in the framing systems components. In order to generate the drawing a default assembly was created using the ({1}) profile: ({2})." },
            {"E026", "The door frame starting in panel ({0}) has a transom glass bite value of 0. The framing system default glass bite ({1}) was used instead" },
            {"E027", "The ({0}) door frame glass bite is 0." },
            {"E028", "The entrance frame starting in panel ({0}) has a different default profile ({1}) than the framing system profile ({2})." },
            {"E029", "The assembly ({0})'s Vertical Trim ({1}) is greater than its Profile ({2})." },
            {"E033", "The part '{0}' from source '{1}' is expected to have a handling of 'Measure (Optimize)' but instead is '{2}'." },
            {"E034", "The part '{0}' from source '{1}' is a 'Measure' handling type and requires an 'Exact Length' to be included in final parts." }
        };

        /// <summary>
        /// Not every error code has an entry here (for example L001, G001 and E018 have none), so
        /// look codes up with TryGetValue. An empty string means there is no resolution to show.
        /// </summary>
        public static Dictionary<string, string> ResolutionMessages = new Dictionary<string, string>()
        {
            { "E500", "It may be from an unexpected or invalid value from a recent command or other change to the elevation. If you just started getting this after modifying an elevation, try undoing the modification to get back to a good state. If the error persists, it is likely a bug and you should contact tech support." },
            {"E501", "If you just started getting this after modifying an elevation, try undoing the modification to get back to a good state. If the error persists and/or the modification causing this should be valid, it is likely a bug and you should contact tech support." },
            {"E502", "If you just started getting this after modifying an elevation, try undoing the modification to get back to a good state. If the error persists and/or the modification causing this should be valid, it is likely a bug and you should contact tech support." },
            {"DRAWING_GENERATION_FAILED", "If you just started getting this after modifying an elevation, try undoing the modification to get back to a good state. If the error persists and/or the modification causing this should be valid, it is likely a bug and you should contact tech support." },

            { "E001", "Change/Edit the frame height or entrance frame height until valid."},
            { "E002", "Change/Edit the entrance frame to be type Subframe"},
            { "E035", "Entrances require at least one panel without a fixed width panel. Try removing any fixed\"Width Panel Command\" in panels ({0})-({1})" },
            { "E003", "Add splices or adjust splice offsets to shorten the cut(s) or choose a different part with an adequate stock length." },
            { "E004", "Verify that if there is a transom header or alternate in the merge command that they have the same profile and reveal values." },
            { "E006", "Try readding the merge. Or remove the merge if no longer needed." },
            { "E007", "Try readding the merge." },
            { "E005", "Try re-syncing parts in the Job Parts View, re-adding the part or removing its system component references to resolve this." },
            { "E008", "Inspect the entrance in the entrance tooltab and correct panel selection." },
            { "E009", "Replace the assembly for this command with another or remove the command using the editor tool tabs." },
            { "E010", "This value can be altered by editing the door frame details under the entrances tooltab." },
            { "E011", "Allow one panel to not have a fixed width or change the \"Original Width\" ({1}) to match the Actual Width ({0}). Or if Force Equal Width Panels is checked in the elevation tool tab, you can uncheck it." },
            { "E012", "Allow one panel to not have a fixed height or change the \"Original Height\" ({1}) to match the Actual Height ({0})." },
            { "E013", "Try undoing the last change made the the elevation or readding the rake command." },
            { "E014", "Profile and reveal can be adjusted in the head assembly component under elevation tooltab → edit framing system → components tab." },
            { "E015", "To correct this either the head reveal or profile can be decreased or increased. These can be adjusted in the head assembly and head receptor component under elevation tooltab → edit framing system → components tab." },
            { "E020", "This can be adjusted in the stop assembly component under elevation tooltab → edit framing system → components tab." },
            { "E021", "Try readding the merge."},
            { "E034", "Add an 'Exact Length' value to part '{0}' from source '{1}'" },

            {"F004", "" },
            { "F001", "Edit the part definition and change the handling or remove the part from the component of the framing system." },
            { "F002", "Check the \"Has Face Covers\" checkbox setting in the framing system view or modify the invalid assembly member." },
            { "F003", "Check the \"Has Pressure Plates\" checkbox setting in the framing system view or modify the invalid assembly member." },

            {"E030", "" },
            { "E032", "Add a \"Flat Filler\" components tab of the door frame or change the setting (Filler Along Bulkheads) to (No Filler)." },
            { "E024", "" },
            { "E025", "Create a ({0}) Component under Edit Framing System → Components" },
            { "E026", "You can change the Transom Glass Bite by editing the Door Frame in the entrances tooltab." },
            { "E027", "You can change the Transom Glass Bite by editing the Door Frame in the entrances tooltab." },
            { "E028", "" },
            { "E029", "Reduce the assemblies Vertical Trim to be be equal to or less than the Profile." },
            { "E033", "Remove it from the source or change the handling type to 'Measure (Optimized)' via the menu (Jobs → Edit Parts...)" }
        };

        // Members the editor uses (the fixed-panel entrance conflict, E035).
        /// <summary>The entrance the error is about.</summary>
        public string EntranceId { get; set; }

        /// <summary>Extra values of the error; for E035 the start and end panel numbers.</summary>
        public object[] ExData { get; set; }
    }

}
