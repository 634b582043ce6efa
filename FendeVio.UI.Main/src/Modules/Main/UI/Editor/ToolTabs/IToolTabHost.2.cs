namespace FendeVio.Modules.Main.UI.Editor.ToolTabs
{
    /// <summary>
    /// Implemented by tool tab view-models that need to react when they become
    /// active or inactive.
    /// </summary>
    public interface IToolTabHost
    {
        /// <summary>
        /// Called immediately before another tool tab becomes active.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Called when the tool tab becomes active.
        /// </summary>
        void Activate();
    }
}
