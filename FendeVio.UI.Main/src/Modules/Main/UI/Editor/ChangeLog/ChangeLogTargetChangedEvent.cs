/*
 * Prism event carrying the change log target the window should show.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.ChangeLog;

public class ChangeLogTargetChangedEvent : PubSubEvent<ChangeLogTarget>
{
}
