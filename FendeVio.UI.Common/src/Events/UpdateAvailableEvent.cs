using Prism.Events;

namespace FendeVio.UI.Common.Events;

/// <summary>
/// Event for notification that a new update was detected and is available for download.
/// </summary>
public class UpdateAvailableEvent : PubSubEvent<FendeVio.Core.Infrastructure.AppUpdateInfo>
{
}
