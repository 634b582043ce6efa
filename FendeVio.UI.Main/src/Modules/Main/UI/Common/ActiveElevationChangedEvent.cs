using Prism.Events;

namespace FendeVio.Modules.Main.UI.Common;

/// <summary>
/// Fired when the active elevation changes. Carries an <see cref="ElevationWrapper"/>.
/// </summary>
public class ActiveElevationChangedEvent : PubSubEvent<ElevationWrapper>
{
}
