using System;
using System.Collections.Generic;
using System.Linq;
using ValvoTec.Controls.Icons;
using CalvaVex.MVVM.Dialogs;

namespace FendeVio.Modules.Main.UI.Common
{
    /// <summary>
    /// Builds the prompts shown when a change to a framing or entrance system that several
    /// elevations share is saved: update every elevation, split a copy off for the elevation
    /// under edit, or cancel.
    /// </summary>
    public static class SharedSystemChangeImpact
    {
        /// <summary>
        /// "Name (Code), Name (Code) and N more"; an elevation without a name shows its code only.
        /// </summary>
        public static string JoinElevationIdentities(IEnumerable<(string Code, string Name)> elevations, int moreCount)
        {
            var names = elevations.Select(e => Identity(e.Code, e.Name)).ToList();
            var text = string.Join(", ", names);
            if (moreCount > 0)
                text += $" and {moreCount} more";
            return text;
        }

        /// <summary>
        /// An entrance system several elevations use: Primary updates every one, OptionTwo (No)
        /// applies the change to the active elevation only.
        /// </summary>
        public static PromptModalRequest ForEntranceSystem(int impactedCount, string elevationList, string activeCode, string activeName)
        {
            return Shared(
                "This entrance system is shared",
                $"{impactedCount} {(impactedCount == 1 ? "entrance uses" : "entrances use")} this system in {elevationList}. " +
                "Updating it changes all of them.",
                elevationList,
                Identity(activeCode, activeName));
        }

        /// <summary>
        /// A framing system several elevations use: Primary updates every one, Second splits a
        /// copy off for the elevation under edit, Third cancels.
        /// </summary>
        public static PromptModalRequest ForFramingSystem(string elevationList, string elevationCode, string elevationName)
        {
            return Shared(
                "This framing system is shared",
                $"This framing system is used by {elevationList}. Updating it changes all of them.",
                elevationList,
                Identity(elevationCode, elevationName),
                thirdLabel: "Cancel");
        }

        /// <summary>Applying a framing system to the listed elevations: OK applies it.</summary>
        public static PromptModalRequest ForApplyFramingSystem(string systemDescription, string elevationList)
        {
            return new PromptModalRequest(
                "Apply Framing System",
                $"Apply \"{systemDescription}\" to the selected elevation(s)?",
                "Apply",
                "Elevation(s):",
                elevationList,
                Width: 500,
                MinWidth: 340,
                AllowScrolling: true,
                MinScrollHeight: 200,
                MinScrollWidth: 200,
                HeaderIconKind: PathIconKind.AlertTriangle);
        }

        // A shared system's prompt: Primary updates every elevation listed, Second the active one only.
        private static PromptModalRequest Shared(string title, string message, string elevationList, string active, string thirdLabel = null) =>
            new PromptModalRequest(
                title,
                message,
                "Update all",
                "Elevation(s) Impacted:",
                elevationList,
                active.Length == 0 ? "Only this elevation" : $"Only {active}",
                null,
                560,
                340,
                true,
                200,
                200,
                PathIconKind.AlertTriangle)
            {
                ThirdLabel = thirdLabel
            };

        private static string Identity(string code, string name)
        {
            code = code?.Trim() ?? string.Empty;
            name = name?.Trim() ?? string.Empty;
            if (name.Length == 0) return code;
            return code.Length == 0 ? name : $"{name} ({code})";
        }
    }
}
