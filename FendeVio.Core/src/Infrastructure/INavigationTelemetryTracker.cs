/*
 * Declares navigation telemetry. In NavigationTelemetryTracker, Start must precede tracking,
 * events are dropped until MarkReady, and FlushAsync uploads through the API client given to
 * Start.
 */
using System;
using System.Threading.Tasks;
using FendeVio.Data.Services;

namespace FendeVio.Core.Infrastructure
{
    /// <summary>
    /// Abstraction for navigation telemetry tracking.
    /// Implemented in FendeVio.Core.Infrastructure.NavigationTelemetryTracker.
    /// </summary>
    public interface INavigationTelemetryTracker
    {
        void Start(IApiClient apiClient, string sessionId, string deviceName, DateTime sessionStartTime);
        void MarkReady();
        void TrackNavigation(string viewName, string regionName);
        void Stop();
        Task FlushAsync();
    }
}
