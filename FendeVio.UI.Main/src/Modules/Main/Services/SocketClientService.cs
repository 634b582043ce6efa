/*
 * Connects a SignalR hub connection to Prism events. Initialize registers handlers for named
 * server messages and for connection lifecycle events, and each handler republishes a matching
 * event through the event aggregator. It then starts the connection with retries and opens a
 * session named after the machine. CleanUpConnection removes those registrations and stops the
 * connection, so Initialize can run again without doubling handlers. LockJob and UnlockJob call
 * hub methods under time limits and only while connected; LockJob turns disconnection, timeouts
 * and known lock failures into error responses instead of exceptions.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using FendeVio.Core;
using FendeVio.Api.Models.Notifications;
using FendeVio.Api.Models.Socket;
using FendeVio.Api.Models.Hubs;

namespace FendeVio.Modules.Main.Services
{
    public class SocketClientService : ISocketClientService
    {
        private readonly HubConnection _hubConnection;
        private readonly Prism.Events.IEventAggregator _eventAggregator;
        private readonly ErrorLogger _errorLogger;

        public SocketClientService(HubConnection hubConnection, Prism.Events.IEventAggregator eventAggregator, ErrorLogger errorLogger)
        {
            _hubConnection = hubConnection;
            this._eventAggregator = eventAggregator;
            this._errorLogger = errorLogger;
        }

        public async Task Initialize()
        {
            // Both string messages ignore their payload and publish an event with no argument.
            _hubConnection.On<string>("test", message => _eventAggregator.GetEvent<TestEvent>().Publish() );
            _hubConnection.On<string>("Disconnect", message => _eventAggregator.GetEvent<ConcurrentDeviceSigninEvent>().Publish());

            // Typed messages are deserialized into the given type and passed on as the event
            // payload unchanged.
            _hubConnection.On<TeamLinkInviteChange>("TeamLinkInviteChanged", change => _eventAggregator.GetEvent<TeamLinkInviteChangedEvent>().Publish(change));
            _hubConnection.On<TeamLinkChange>("TeamLinkChanged", change => _eventAggregator.GetEvent<TeamLinkChangedEvent>().Publish(change));
            _hubConnection.On<TransferChange>("TransferChanged", change => _eventAggregator.GetEvent<TransferChangeEvent>().Publish(change));
            _hubConnection.On<JobChangedNotification>("JobChanged", change => _eventAggregator.GetEvent<JobChangedEvent>().Publish(change));

            // These subscriptions are undone in CleanUpConnection. Calling Initialize twice
            // without it in between would attach each handler twice.
            _hubConnection.Reconnecting += _hubConnection_Reconnecting;
            _hubConnection.Closed += _hubConnection_Closed;
            _hubConnection.Reconnected += _hubConnection_Reconnected;

            // A failed attempt waits 5 seconds before the next one. The delay also follows the
            // third failure, so three failures mean about 15 seconds of waiting before control
            // moves on to BeginSession.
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

            // The session is identified by Environment.MachineName. An Error in the response
            // becomes a thrown Exception carrying its message, so the caller of Initialize sees a
            // refused session as an exception.
            var beginSessionResponse = await _hubConnection.InvokeAsync<BeginSessionResponse>("BeginSession", new BeginSessionRequest { DeviceName = Environment.MachineName });
            if (beginSessionResponse.Error != null)
            {
                throw new Exception($"Failed to start a session: {beginSessionResponse.Error.Message}");
            }
        }

        /// <summary>
        /// Closed and Reconnecting forward only the exception's message, which is null when no
        /// exception is supplied.
        /// </summary>
        private Task _hubConnection_Closed(Exception arg)
        {
            _eventAggregator.GetEvent<HubConnectionClosedEvent>().Publish(arg?.Message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Forwards the string SignalR supplies on reconnection, the new connection id.
        /// </summary>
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

        /// <summary>
        /// Connecting, Reconnecting and Disconnected states all give false.
        /// </summary>
        public bool IsHubConnected()
        {
            if (_hubConnection.State == HubConnectionState.Connected)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// All server message handlers and connection state subscriptions are removed here, the
        /// Closed subscription only after the connection has stopped.
        /// </summary>
        public async Task CleanUpConnection()
        {
            if (_hubConnection == null)
            {
                return;
            }

            //Remove event handlers. This is important if the service is "reinitialized" We don't want to set up the handlers twice.
            _hubConnection.Reconnected -= _hubConnection_Reconnected;
            _hubConnection.Reconnecting -= _hubConnection_Reconnecting;
            // Remove drops every handler registered under that method name.
            _hubConnection.Remove("test");
            _hubConnection.Remove("Disconnect");
            _hubConnection.Remove("TeamLinkInviteChanged");
            _hubConnection.Remove("TeamLinkChanged");
            _hubConnection.Remove("TransferChanged");
            _hubConnection.Remove("JobChanged");

            // Closed is unsubscribed only after StopAsync, so subscribers still receive a
            // HubConnectionClosedEvent for this stop.
            await _hubConnection.StopAsync();
            _hubConnection.Closed -= _hubConnection_Closed;
        }

        /// <summary>
        /// Does nothing when not connected. After 15 seconds the call is cancelled and the timeout
        /// is ignored. Any other exception goes to the error logger instead of propagating.
        /// </summary>
        public async Task UnlockJob()
        {
            try
            {
                if (_hubConnection.State == HubConnectionState.Connected)
                {
                    using (var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(15)))
                    {
                        await _hubConnection.InvokeAsync("UnlockJob", cts.Token);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex) { await _errorLogger.Catch(ex); }
        }

        /// <summary>
        /// Attempts to acquire the exclusive lock on a Job.
        /// </summary>
        /// <param name="jobId">The job to lock.</param>
        public async Task<JobLockResponse> LockJob(string jobId, bool force = false)
        {
            // No server call is made when disconnected; the caller gets a CONNECTION_ERROR
            // response.
            if (_hubConnection.State != HubConnectionState.Connected)
                return new JobLockResponse(new ErrorDetails("CONNECTION_ERROR", "Not connected to server. Please check your internet connection and try again."));

            // 30-second limit; the finally block disposes the source on every path.
            var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30));
            var procedure = "LockJob";

            try
            {
                var response = await _hubConnection.InvokeAsync<JobLockResponse>(procedure, new JobLockRequest { JobId = jobId, Force = force }, cts.Token);

                if (response.Error != null)
                {
                    var error = response.Error;
                    // These four error names reach the caller as ordinary responses. Any other
                    // name throws an exception naming LockJob, which propagates because only
                    // cancellation is caught below.
                    if (error.Name == "JOB_NOT_FOUND" || error.Name == "ACCESS_DENIED" || error.Name == "JOB_IN_USE" || error.Name == "JOB_LOCK_FAILED")
                        return response;

                    throw new Exception($"Error calling remote procedure {procedure}: '{error.Name}' - '{error.Message}'");
                }

                return response;
            }
            catch (OperationCanceledException)
            {
                // A timeout becomes a TIMEOUT error response rather than an exception.
                return new JobLockResponse(new ErrorDetails("TIMEOUT", "Server did not respond in time. Please try again."));
            }
            finally
            {
                cts?.Dispose();
            }
        }
    }

    /// <summary>Published when the SignalR connection is temporarily lost and automatic reconnection is in progress.</summary>
    public class HubReconnectingEvent : Prism.Events.PubSubEvent<string>
    {
        public string Message;
    }

    /// <summary>Published when the SignalR connection has been re-established.</summary>
    public class HubReconnectedEvent : Prism.Events.PubSubEvent<string>
    {
        public string Message;
    }

    /// <summary>Published when the SignalR connection has been closed.</summary>
    public class HubConnectionClosedEvent : Prism.Events.PubSubEvent<string>
    {
        public string Message;
    }
}
