/*
 * Declares a Prism pub/sub event whose subscribers receive one boolean payload.
 */
using Prism.Events;

namespace FendeVio.Modules.Main.UI.Editor.Explorer;

public class ActiveElevationFilterNavigationSuppressedEvent : PubSubEvent<bool>;
