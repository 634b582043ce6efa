/*
 * Sends usage telemetry to Application Insights through one TelemetryClient built from a fixed
 * connection string. SetContext is called before tracking so that events carry session, user and
 * machine details. Page views are tracked either plain or with a measured duration, and Flush
 * pushes out the items the client has buffered.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;
using FendeVio.Core.Infrastructure;
using ITelemetry = FendeVio.Core.Infrastructure.ITelemetry;

namespace FendeVio.Core
{
    public class Telemetry:ITelemetry
    {
        private TelemetryConfiguration _configuration;
        private TelemetryClient _telemetryClient;

        public Telemetry()
        {
            _configuration = TelemetryConfiguration.CreateDefault();
            _configuration.ConnectionString = "InstrumentationKey=YOUR_INSTRUMENTATION_KEY;IngestionEndpoint=https://eastus-8.in.applicationinsights.azure.com/;LiveEndpoint=https://eastus.livediagnostics.monitor.azure.com/";
            _telemetryClient = new TelemetryClient(_configuration);
            
        }

        public void SetContext(string user)
        {
            // Each call starts a new random session id, so calling it again puts later events into
            // a separate session.
            _telemetryClient.Context.Session.Id = Guid.NewGuid().ToString();
            _telemetryClient.Context.User.AccountId = user;
            // The machine name is stored in the device's OEM-name field.
            _telemetryClient.Context.Device.OemName = Environment.MachineName;
            _telemetryClient.Context.Device.OperatingSystem = Environment.OSVersion.ToString();
        }
        public void TrackPageView(string page)
        {
            _telemetryClient.TrackPageView(page);
        }

        public void Flush()
        {
            // Sending is buffered, so items that are tracked but never flushed may not go out
            // before the process exits.
            _telemetryClient.Flush();
        }

        public void TrackPageMetric(string pageName, DateTime startTime)
        {
            // The duration is the local clock time elapsed since startTime: a start 1.5 seconds
            // ago gives a duration of 1.5 seconds.
            PageViewTelemetry pvTelemetry = new PageViewTelemetry(pageName);
            // Calculate the page load time
            TimeSpan sw = DateTime.Now - startTime;


            // Set the Duration property of the page view item to the timespan used to render the page load.
            pvTelemetry.Duration = sw;
            _telemetryClient.TrackPageView(pvTelemetry);



            
        }


    }
}
