using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FendeVio.Data.Services;
using FendeVio.Models;

namespace FendeVio.Core.Infrastructure
{
    /// <summary>
    /// Tracks navigation events and batches them for telemetry upload.
    /// Thread-safe: navigation events can fire on any thread.
    /// </summary>
    public class NavigationTelemetryTracker : INavigationTelemetryTracker
    {
        /// <summary>
        /// Reaching this many queued events triggers an upload without waiting for the timer.
        /// </summary>
        private const int MAX_BATCH_SIZE = 50;
        /// <summary>
        /// 150000 ms is 2.5 minutes, used both as the first due time and as the repeat period.
        /// </summary>
        private const int FLUSH_INTERVAL_MS = 150000; // 2 minutes 30 seconds

        private readonly object _lock = new object();
        private readonly List<NavigationEvent> _eventBatch = new List<NavigationEvent>();
        
        private IApiClient _apiClient;
        private string _sessionId;
        private string _deviceName;
        private DateTime _sessionStartTime;
        private Timer _flushTimer;
        private bool _started;
        private string _lastViewName;
        private DateTime _lastNavigationTime;
        
        /// <summary>
        /// Initializes the navigation tracker with session information.
        /// </summary>
        /// <param name="apiClient">API client for uploading data.</param>
        /// <param name="sessionId">Unique session identifier.</param>
        /// <param name="deviceName">Device type (e.g., "windows").</param>
        /// <param name="sessionStartTime">Session start timestamp.</param>
        public void Start(IApiClient apiClient, string sessionId, string deviceName, DateTime sessionStartTime)
        {
            // Repeat calls are ignored, so the first API client and session details stay in use
            // until Stop.
            if (_started)
                return;
                
            _apiClient = apiClient;
            _sessionId = sessionId;
            _deviceName = deviceName;
            _sessionStartTime = sessionStartTime;
            _started = true;
            
            // Seeds the duration clock, but the first tracked event still reports 0 ms because no
            // view has been recorded yet.
            _lastNavigationTime = DateTime.UtcNow;
            
            // Start periodic flush timer (2.5 minutes)
            _flushTimer = new Timer(
                state => _ = FlushAsync(),
                null,
                FLUSH_INTERVAL_MS,
                FLUSH_INTERVAL_MS
            );
        }

        /// <summary>
        /// Separate from _started, and both must be true before any event is recorded. Events
        /// arriving earlier are dropped, not queued.
        /// </summary>
        private bool _ready;

        /// <summary>
        /// Signals that the main window is loaded and navigation events should be tracked.
        /// Events before this point are silently discarded.
        /// </summary>
        public void MarkReady()
        {
            _ready = true;
        }

        /// <summary>
        /// Records a navigation event. ElevationDrawingView transitions are excluded.
        /// </summary>
        public void TrackNavigation(string viewName, string regionName)
        {
            if (!_started || !_ready)
                return;
            
            // Skip intermediate clicks within Elevation Drawing view
            if (viewName.Contains("ElevationDrawing"))
                return;

            var now = DateTime.UtcNow;
            // Duration is the time spent on the previous view. For example, navigating at 10:00:05
            // after a navigation at 10:00:00 records 5000.
            var durationMs = (_lastViewName != null)
                ? (int)(now - _lastNavigationTime).TotalMilliseconds
                : 0;

            var nav = new NavigationEvent
            {
                ViewName    = viewName,
                RegionName  = regionName,
                Timestamp   = now,
                DurationMs  = durationMs,
            };

            // The lock guards the batch against the timer's FlushAsync, which runs on a
            // thread-pool thread.
            lock (_lock)
            {
                _eventBatch.Add(nav);
            }

            _lastViewName      = viewName;
            _lastNavigationTime = now;

            // Flush early if batch is full
            if (_eventBatch.Count >= MAX_BATCH_SIZE)
            {
                // Fire-and-forget, because FlushAsync swallows its own failures.
                _ = FlushAsync();
            }
        }
        
        /// <summary>
        /// Stops the tracker and cleans up resources.
        /// </summary>
        public void Stop()
        {
            if (!_started)
                return;
                
            // Clearing _started turns later TrackNavigation calls into no-ops. Events already
            // batched stay until FlushAsync is called.
            _started = false;
            _flushTimer?.Dispose();
            _flushTimer = null;
        }
        
        /// <summary>
        /// Uploads accumulated events through the API client and clears the batch.
        /// </summary>
        public async Task FlushAsync()
        {
            List<NavigationEvent> eventsToFlush;
            
            lock (_lock)
            {
                // An empty batch returns without calling the API.
                if (_eventBatch.Count == 0)
                    return;
                    
                // Copy and clear
                eventsToFlush = new List<NavigationEvent>(_eventBatch);
                // The batch is taken and cleared under the lock, so events recorded during the
                // upload go into the next batch. A failed upload does not requeue its events.
                _eventBatch.Clear();
            }
            
            try
            {
                var batch = new NavigationTelemetryBatch
                {
                    UserId = "", // Will be populated by server
                    SessionId = _sessionId ?? "",
                    DeviceName = _deviceName ?? "",
                    SessionStartTime = _sessionStartTime,
                    Events = eventsToFlush
                };
                
                await _apiClient.NavigationTelemetry.RecordBatchAsync(batch);
            }
            catch
            {
                // Telemetry failure should not affect the app
            }
        }
    }
}
