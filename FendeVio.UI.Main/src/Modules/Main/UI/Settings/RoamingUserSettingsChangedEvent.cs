/*
 * Defines Prism event-aggregator messages for settings changes. One is a signal with no payload
 * for roaming user settings. The other is a drawing-settings event whose argument object is
 * read-only once built.
 */
using Prism.Events;
using FendeVio.Models;

namespace FendeVio.Modules.Main.UI.Settings
{
    public class RoamingUserSettingsChangedEvent : PubSubEvent
    {
    }

    public class DrawingSettingsChangedEvent : PubSubEvent<DrawingSettingsChangedEventArgs>
    { }

    public class DrawingSettingsChangedEventArgs
    {
        /// <summary>
        /// All three flags default to false, so publishers pass only the ones they need and
        /// subscribers must check each flag before acting.
        /// </summary>
        public DrawingSettingsChangedEventArgs(RoamingDrawingSettings drawingSettings, bool shouldRedraw = false, bool shouldUpdateDockDrawingSettings = false, bool marksCustom = false)
        {
            DrawingSettings = drawingSettings;
            ShouldRedraw = shouldRedraw;
            ShouldUpdateDockDrawingSettings = shouldUpdateDockDrawingSettings;
            MarksCustom = marksCustom;
        }

        public bool MarksCustom { get; }
        public RoamingDrawingSettings DrawingSettings { get; }
        public bool ShouldRedraw { get; }
        public bool ShouldUpdateDockDrawingSettings { get; }
    }
}
