/*
 * Bridges a SignalR hub connection to Prism's event aggregator and wraps the job-lock hub calls.
 * Initialize must run first: it registers handlers that republish each server message as an
 * aggregator event, hooks the connection lifecycle events, starts the connection and begins a
 * session. CleanUpConnection undoes those registrations and stops the hub. LockJob and UnlockJob
 * call the hub only while it reports Connected, and neither lets a timeout escape as an exception.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Prism.Events;
using FendeVio.Api.Models.Hubs;
using FendeVio.Api.Models.Notifications;
using FendeVio.Api.Models.Socket;
using FendeVio.Core;
using FendeVio.Modules.Main.Services;

namespace FendeVio.Modules.Main.Services
{
    public class SocketClientService : ISocketClientService
    {
        private readonly HubConnection _hubConnection;
        private readonly IEventAggregator _eventAggregator;
        private readonly ErrorLogger _errorLogger;

        public SocketClientService(HubConnection hubConnection, IEventAggregator eventAggregator, ErrorLogger errorLogger)
        {
            _hubConnection = hubConnection;
            _eventAggregator = eventAggregator;
            _errorLogger = errorLogger;
        }

        public async Task Initialize()
        {
            // The test and Disconnect payloads are ignored; only the fact that the message arrived
            // is published.
            _hubConnection.On("test", (string message) =>
            {
                _eventAggregator.GetEvent<TestEvent>().Publish();
            });

            _hubConnection.On("Disconnect", (string message) =>
            {
                _eventAggregator.GetEvent<ConcurrentDeviceSigninEvent>().Publish();
            });

            _hubConnection.On<TeamLinkInviteChange>("TeamLinkInviteChanged",
                change => _eventAggregator.GetEvent<TeamLinkInviteChangedEvent>().Publish(change));
            _hubConnection.On<TeamLinkChange>("TeamLinkChanged",
                change => _eventAggregator.GetEvent<TeamLinkChangedEvent>().Publish(change));
            _hubConnection.On<TransferChange>("TransferChanged",
                change => _eventAggregator.GetEvent<TransferChangeEvent>().Publish(change));
            _hubConnection.On<JobChangedNotification>("JobChanged",
                change => _eventAggregator.GetEvent<JobChangedEvent>().Publish(change));

            // These handlers forward the exception message, or the connection id on reconnect; a
            // null exception publishes null.
            _hubConnection.Reconnecting += _hubConnection_Reconnecting;
            _hubConnection.Closed += _hubConnection_Closed;
            _hubConnection.Reconnected += _hubConnection_Reconnected;

            // Up to three StartAsync attempts, waiting 5 seconds after each failure. After the
            // third failure the loop simply ends and execution continues to BeginSession.
            int trycount = 0;
            while (trycount < 3)
            {
                try
                {
                    trycount++;
                    await _hubConnection.StartAsync();
                    break;
                }
                catch
                {
                    await Task.Delay(5000);
                }
            }

            // Sends this machine's name as the device name; an Error in the response is raised as
            // an exception carrying its message.
            BeginSessionResponse beginSessionReponse = await _hubConnection.InvokeAsync<BeginSessionResponse>("BeginSession", new BeginSessionRequest()
            {
                DeviceName = Environment.MachineName
            });

            if (beginSessionReponse.Error != null)
            {
                throw new Exception("Failed to start a session: " + beginSessionReponse.Error.Message);
            }
        }

        private Task _hubConnection_Closed(Exception arg)
        {
            _eventAggregator.GetEvent<HubConnectionClosedEvent>().Publish(arg?.Message);
            return Task.CompletedTask;
        }

        private Task _hubConnection_Reconnected(string arg)
        {
            _eventAggregator.GetEvent<HubReconnectedEvent>().Publish(arg);
            return Task.CompletedTask;
        }

        private Task _hubConnection_Reconnecting(Exception arg)
        {
            _eventAggregator.GetEvent<HubReconnectingEvent>().Publish(arg?.Message);
            return Task.CompletedTask;
        }

        public bool IsHubConnected()
        {
            if (_hubConnection.State == HubConnectionState.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reconnected and Reconnecting are detached before stopping, but Closed only after
        /// StopAsync, so the Closed handler is still attached while the connection stops. Remove
        /// drops every handler registered under each method name.
        /// </summary>
        public async Task CleanUpConnection()
        {
            if (_hubConnection == null)
            {
                return;
            }

            _hubConnection.Reconnected -= _hubConnection_Reconnected;
            _hubConnection.Reconnecting -= _hubConnection_Reconnecting;
            _hubConnection.Remove("test");
            _hubConnection.Remove("Disconnect");
            _hubConnection.Remove("TeamLinkInviteChanged");
            _hubConnection.Remove("TeamLinkChanged");
            _hubConnection.Remove("TransferChanged");
            _hubConnection.Remove("JobChanged");
            await _hubConnection.StopAsync();
            _hubConnection.Closed -= _hubConnection_Closed;
        }

        public async Task UnlockJob()
        {
            try
            {
                // When the hub is not Connected the unlock is skipped without notice.
                if (_hubConnection.State == HubConnectionState.Connected)
                {
                    // Waits at most 15 seconds. Any failure other than a timeout is logged and
                    // shown to the user rather than thrown.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    await _hubConnection.InvokeAsync("UnlockJob", cts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // Timed out waiting for unlock
            }
            catch (Exception ex)
            {
                await _errorLogger.Catch(ex, true);
            }
        }

        /// <summary>
        /// Returns an error result instead of throwing when there is no connection
        /// (CONNECTION_ERROR) and when 30 seconds pass without a reply (TIMEOUT).
        /// </summary>
        public async Task<JobLockResponse> LockJob(string jobId, bool force = false)
        {
            if (_hubConnection.State != HubConnectionState.Connected)
                return new JobLockResponse(new ErrorDetails(
                    "CONNECTION_ERROR",
                    "Not connected to server. Please check your internet connection and try again."));

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));

            try
            {
                var result = await _hubConnection.InvokeAsync<JobLockResponse>(
                    "LockJob", new JobLockRequest { JobId = jobId, Force = force }, cts.Token);

                if (result.Error != null)
                {
                    var error = result.Error;
                    // These four server error names come back as the result for the caller to
                    // handle. Any other error name is thrown as an exception, which this method
                    // does not catch.
                    if (error.Name is "JOB_NOT_FOUND" or "ACCESS_DENIED" or "JOB_IN_USE" or "JOB_LOCK_FAILED")
                        return result;
                    throw new Exception(
                        $"Error calling remote procedure {nameof(LockJob)}: '{error.Name}' - '{error.Message}'");
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                return new JobLockResponse(new ErrorDetails(
                    "TIMEOUT",
                    "Server did not respond in time. Please try again."));
            }
        }
    }

    /// <summary>
    /// Payload types for the lifecycle events; subscribers receive the string passed to Publish,
    /// which may be null.
    /// </summary>
    public class HubReconnectingEvent : PubSubEvent<string>
    {
        public string Message;
    }

    public class HubReconnectedEvent : PubSubEvent<string>
    {
        public string Message;
    }

    public class HubConnectionClosedEvent : PubSubEvent<string>
    {
        public string Message;
    }
}
