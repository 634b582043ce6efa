/*
 * Runs a periodic license check. A timer reads the saved token through the license service and,
 * when allowed, sends it for refresh. It then stores or deletes the returned token and records a
 * user-facing message in LastError. Every outcome except the too-early skip is reported through
 * LicenseRefreshed, posted to the synchronization context captured in the constructor, so handlers
 * and the IsRefreshing reset run on that context's thread. Stop halts the timer; when a refresh is
 * still in flight, it defers LicenseManagerStopped until that refresh reports.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ValvoTec.FendeVio.Licensing.Interop;
using log4net;

namespace ValvoTec.FendeVio.Licensing
{
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("69A92D56-8CDC-4D62-A33B-B1E44E194909")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComSourceInterfaces(typeof(IComLicenseManagerEvents))]
	public class LicenseManager : ILicenseManager, IComLicenseManager
	{
		public event LicenseRefreshedEventHandler LicenseRefreshed;
		public event LicenseManagerStoppedEventHandler LicenseManagerStopped;

		private ILicenseService _licenseService;
		/// <summary>
		/// Created anew by each Start; its IsEnabled state is how Start and Stop tell whether the
		/// manager is running.
		/// </summary>
		private DispatcherTimer _timer;
		/// <summary>
		/// Ten minutes, converted to whole seconds when Start builds the timer.
		/// </summary>
		private const int DEFAULT_REFRESH_INTERVAL_IN_MILLISECONDS = 600000;
		/// <summary>
		/// Context captured at construction; OnLicenseRefreshed and Stop post through it so events
		/// reach the constructing thread.
		/// </summary>
		private SynchronizationContext _synchronizationContext;
		private readonly ILog logger;

		public LicenseManager()
		{
			logger = LogManager.GetLogger("LicenseManager");

			// With no context on this thread, a dispatcher-backed context is created for the
			// current thread and installed, so later posts queue to this thread's dispatcher and
			// run only while that dispatcher processes its queue.
			if (SynchronizationContext.Current == null)
			{
				logger.Debug(string.Format("Getting dispatcher for thread {0} ({1})",
					AppDomain.GetCurrentThreadId(),
					Thread.CurrentThread.ManagedThreadId));
				_synchronizationContext = new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher);
				SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
			}
			else
			{
				logger.Debug(string.Format("LicenseManager ctor. (Thread={0} SynchContext={1})",
					Thread.CurrentThread.ManagedThreadId, SynchronizationContext.Current.GetType().Name));
				_synchronizationContext = SynchronizationContext.Current;
			}
		}

		/// <summary>
		/// Runs the context capture first, then sets the service and the 600000 ms default; the
		/// parameterless constructor alone leaves both unset.
		/// </summary>
		public LicenseManager(ILicenseService licenseService) : this()
		{
			_licenseService = licenseService;
			Interval = DEFAULT_REFRESH_INTERVAL_IN_MILLISECONDS;
		}

		/// <summary>
		/// Start sets it to true before the first refresh and RefreshToken clears it on every
		/// attempt that reaches the server check, so a tick calls the server only after it is set
		/// true again.
		/// </summary>
		public bool UserIsActive { get; set; }

		/// <summary>
		/// Refresh period in milliseconds, read only when Start builds the timer.
		/// </summary>
		public int Interval { get; set; }

		public string LastError { get; set; }

		/// <summary>
		/// Set at the start of RefreshToken and cleared in the posted LicenseRefreshed callback, or
		/// directly on the too-early path; Stop reads it to decide whether to wait.
		/// </summary>
		public bool IsRefreshing { get; set; }

		public bool IsRunning { get; private set; }

		public void Start(bool refreshImmediately = true)
		{
			// A stopped timer is replaced, so Start after Stop builds a fresh timer and Tick
			// handler.
			if (_timer == null || !_timer.IsEnabled)
			{
				try
				{
					_timer = new DispatcherTimer();
					// Integer division keeps whole seconds: 600000 gives 600 s, 1500 gives 1 s.
					_timer.Interval = new TimeSpan(0, 0, Interval / 1000);
					// The returned Task is not awaited; RefreshToken catches its own exceptions
					// and reports them through LastError.
					_timer.Tick += (object sender, EventArgs e) =>
					{
						RefreshToken();
					};

					IsRunning = true;
					_timer.Start();

					if (refreshImmediately)
					{
						// Lets the first refresh pass the UserIsActive gate.
						UserIsActive = true;
						RefreshToken();
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Error starting the license manager", ex);
				}
			}
			else
			{
				// Calling Start a second time without Stop lands here.
				throw new InvalidOperationException("LicenseManager is already running");
			}
		}

		/// <summary>
		/// One check: read the saved token, skip or call the server, then save or delete the token
		/// and set LastError.
		/// </summary>
		private async Task RefreshToken()
		{
			try
			{
				IsRefreshing = true;
				var token = _licenseService.GetSavedToken();

				// No usable saved token (missing, unverified or bound to another machine id) or no
				// activity since the last attempt: report without calling the server.
				if (token == null || !UserIsActive)
				{
					UserIsActive = false;
					OnLicenseRefreshed();
					return;
				}

				// Skips when the clock is more than two seconds before the token's Timestamp: with
				// Timestamp 12:00:10, a check at 12:00:05 returns here while one at 12:00:09 goes
				// on. This path raises no event and leaves UserIsActive as it was.
				if (DateTime.UtcNow < token.Timestamp.AddSeconds(-2))
				{
					IsRefreshing = false;
					return;
				}

				// Cleared before the call so the next tick reaches the server only if activity is
				// reported again.
				UserIsActive = false;
				LicenseTokenResult licenseTokenResult = null;
				try
				{
					// Errors from the service call end in the catch below with LastError set; the
					// saved token file is left untouched.
					licenseTokenResult = await _licenseService.RefreshToken(token);
				}
				catch (Exception ex)
				{
					LastError = "Unexpected error while checking license: " + ex.GetBaseException().Message;
					OnLicenseRefreshed();
					return;
				}

				var refreshedToken = licenseTokenResult.Token;
				// No token in the result means the server or the decode step rejected it: the
				// saved token is deleted and the result's error, or a generic message, is shown.
				if (refreshedToken == null)
				{
					_licenseService.SignOut();

					if (licenseTokenResult.HasError)
						LastError = licenseTokenResult.Error;
					else
						LastError = "Unexpected response format. Contact tech support if the issue persists.";

					OnLicenseRefreshed();
					return;
				}

				// A token with zero or negative DaysLeft is not kept; the file is deleted, and
				// SetErrorMessage still supplies the reason.
				if (refreshedToken.DaysLeft > 0)
					_licenseService.SaveToken(licenseTokenResult.EncryptedToken);
				else
					_licenseService.SignOut();

				SetErrorMessage(licenseTokenResult);
				OnLicenseRefreshed();
			}
			catch (Exception ex)
			{
				LastError = "Unexpected error while checking license: " + ex.GetBaseException().Message;
				OnLicenseRefreshed();
			}
		}

		/// <summary>
		/// Picks LastError in priority order: the result's own error, then the token's LicenseError
		/// (codes NoLicense and Expired get fixed text), then IsExpired; otherwise it clears the
		/// message. The token must be non-null, which RefreshToken checks first.
		/// </summary>
		private void SetErrorMessage(LicenseTokenResult licenseTokenResult)
		{
			var token = licenseTokenResult.Token;

			if (licenseTokenResult.HasError)
			{
				LastError = licenseTokenResult.Error;
				return;
			}

			if (token.LicenseError != null)
			{
				if (token.LicenseError == "NoLicense")
					LastError = "You do not appear to have a license to use FendeVio.";
				else if (token.LicenseError == "Expired")
					LastError = "Your license has expired.";
				else
					LastError = token.LicenseError;
			}
			else if (token.IsExpired)
			{
				LastError = "Your license has expired.";
			}
			else
			{
				LastError = null;
			}

			return;
		}
		protected void OnLicenseRefreshed()
		{
			logger.Debug(string.Format("Posted token refresh from thread {0} ({1})",
				AppDomain.GetCurrentThreadId(),
				Thread.CurrentThread.ManagedThreadId));
			// Posted rather than invoked, so IsRefreshing stays true until the context's thread
			// runs this callback.
			_synchronizationContext.Post(state =>
			{
				logger.Debug(string.Format("Posted token refresh to thread {0} ({1})",
					AppDomain.GetCurrentThreadId(),
					Thread.CurrentThread.ManagedThreadId));
				IsRefreshing = false;
				LicenseRefreshed?.Invoke();
			}, null);
		}

		/// <summary>
		/// Handler exceptions are logged and swallowed so the posted stop work completes.
		/// </summary>
		protected void OnLicenseManagerStopped()
		{
			try
			{
				LicenseManagerStopped?.Invoke();
			}
			catch (Exception ex)
			{
				logger.Error("Error invoking LicenseManagerStopped event.", ex);
			}
		}

		public void Stop()
		{
			try
			{
				// Not running: the stopped notification is still posted, so callers get
				// LicenseManagerStopped either way.
				if (_timer == null || !_timer.IsEnabled)
				{
					_synchronizationContext.Post(OnLicenseManagerStoppedPost, null);
					return;
				}

				// Stopping the timer prevents new ticks but not a refresh already awaiting the
				// server.
				_timer.Stop();

				if (IsRefreshing)
				{
					// don't stop the manager until the last token refresh is done.
					LicenseRefreshed += this.StopLicenseManagerOnLicenseRefreshed;
				}
				else
				{
					_synchronizationContext.Post(OnLicenseManagerStoppedPost, null);
				}
			}
			catch (Exception ex)
			{
				logger.Error("Error stopping license manager", ex);
				throw ex;
			}
		}

		private void OnLicenseManagerStoppedPost(object state)
		{
			IsRunning = false;
			OnLicenseManagerStopped();
		}

		/// <summary>
		/// One-shot handler that removes itself, so later refreshes after a new Start do not raise
		/// LicenseManagerStopped again.
		/// </summary>
		private void StopLicenseManagerOnLicenseRefreshed()
		{
			IsRunning = false;
			LicenseRefreshed -= this.StopLicenseManagerOnLicenseRefreshed;
			OnLicenseManagerStopped();
		}
	}
}
