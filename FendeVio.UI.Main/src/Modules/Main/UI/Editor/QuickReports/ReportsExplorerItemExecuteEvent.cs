using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Editor.QuickReports
{
    /// <summary>
    /// Published when the user executes an export or view entry in the panel.
    /// </summary>
    public class ReportsExplorerItemExecuteEvent : PubSubEvent<ReportsExplorerItemExecuteEventPayload> { }

    /// <summary>
    /// Carries enough to dispatch without a lookup: ItemType separates export from view because
    /// ItemId alone can repeat across both.
    /// </summary>
    public class ReportsExplorerItemExecuteEventPayload
    {
        /// <summary>
        /// Required to disambiguate ItemId, since the same Id such as "FinalParts" names both an
        /// export and a view.
        /// </summary>
        public QuickAccessItemType ItemType { get; set; }

        /// <summary>Definition Id of the selected report or view (e.g. "FinalParts").</summary>
        public string ItemId { get; set; } = string.Empty;

        /// <summary>
        /// Command name used to dispatch to the correct view or export handler.
        /// </summary>
        public string CommandName { get; set; } = string.Empty;

        /// <summary>
        /// Display name of the entry, carried along for use by the handler.
        /// </summary>
        public string Name { get; set; } = string.Empty;
    }
}
