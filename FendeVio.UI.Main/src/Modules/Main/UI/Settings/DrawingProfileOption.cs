using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Modules.Main.Controls;

namespace FendeVio.Modules.Main.UI.Settings
{
    /// <summary>
    /// One entry in the Drawing Settings profile ComboBox. The dropdown is sourced from
    /// two different data stores, so each entry tracks which store its underlying
    /// RoamingDrawingSettings row came from (SourceKind/ProfileName). A divider entry
    /// (IsDivider == true) is a non-selectable "Personal"/"Team" section header.
    /// Personal and Team profiles can share names, so the name alone does not identify
    /// an entry.
    /// </summary>
    public class DrawingProfileOption : IComboDividerOption
    {
        public string DisplayName { get; set; } = string.Empty;
        public bool IsDivider { get; set; }
        public DrawingSettingsSourceKind SourceKind { get; set; }
        public string ProfileName { get; set; } = string.Empty;

        public override string ToString() => DisplayName;

        /// <summary>
        /// Flattens the user's personal and team roaming-profile lists into a single
        /// display-ordered list (alphabetically sorted within each section), prefixed by
        /// non-selectable "Personal"/"Team" divider entries.
        /// </summary>
        public static List<DrawingProfileOption> Build(
            IEnumerable<RoamingDrawingSettings>? personal,
            IEnumerable<RoamingDrawingSettings>? team)
        {
            var options = new List<DrawingProfileOption>();
            AppendSection(options, "Personal", DrawingSettingsSourceKind.Personal, personal);
            AppendSection(options, "Team", DrawingSettingsSourceKind.Team, team);
            return options;
        }

        private static void AppendSection(
            List<DrawingProfileOption> options,
            string sectionName,
            DrawingSettingsSourceKind kind,
            IEnumerable<RoamingDrawingSettings>? profiles)
        {
            // Null lists, null entries and blank names are dropped, so a section with nothing left
            // adds neither a divider nor entries.
            var sorted = profiles?
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Name))
                .OrderBy(p => p.Name)
                .ToList();

            // An empty section is skipped entirely so no divider appears with nothing under it.
            if (sorted is null || sorted.Count == 0)
                return;

            // Dividers leave SourceKind at its default and ProfileName empty, so check IsDivider
            // before reading SourceKind.
            options.Add(new DrawingProfileOption { DisplayName = sectionName, IsDivider = true });
            foreach (var p in sorted)
            {
                // DisplayName and ProfileName both hold the profile name; SourceKind is what tells
                // a Personal entry from a Team entry of the same name.
                options.Add(new DrawingProfileOption
                {
                    DisplayName = p.Name,
                    SourceKind = kind,
                    ProfileName = p.Name
                });
            }
        }
    }
}
