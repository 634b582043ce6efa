using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using DryIoc;
using CalvaVex.MVVM.Helpers;
using Prism.Common;
using Prism.Regions;
using FendeVio.UI.Common.Settings;
using FendeVio.UI.Common.UI;

namespace FendeVio.UI.Common.Prism;

/// <summary>
/// Opens each view in its own GenericWindow with a private region manager, tracks open windows by
/// their WindowManager, and saves placement per view URI.
/// </summary>
public class WindowNavigationService : IWindowNavigationService
{
	private readonly IResolver _container;
	private readonly IRegionManager _regionManager;
	private readonly IFormSettingsService _formSettingService;

	/// <summary>
	/// One entry per open window; entries are removed in that window's Closing handler.
	/// </summary>
	private Dictionary<WindowManager, WindowNavigationEntry> _windowsByWindowManager { get; set; } = new();

	/// <summary>
	/// Dialogs currently inside ShowDialog; more than one when dialogs are nested.
	/// </summary>
	private readonly HashSet<Window> _modalWindows = [];

	// Modal dialogs block all top-level windows by default, which also freezes background
	// work that marshals updates to the UI thread. Re-enable any open GenericWindow whose
	// view opts in via IStaysInteractiveDuringModalDialogs.
	// P/Invoke EnableWindow bypasses Window.IsEnabled bindings so other views cannot veto it.
	[DllImport("user32.dll")]
	private static extern bool EnableWindow(nint hWnd, bool bEnable);
	
	
	
	public WindowNavigationService(IResolver container, IRegionManager regionManager, IFormSettingsService formSettingService)
	{
		_container = container;
		_regionManager = regionManager;
		_formSettingService = formSettingService;
	}

	/// <summary>
	/// Windows need a parent manager and parameters, so this overload always throws.
	/// </summary>
	public void Show(string uri)
	{
		throw new NotSupportedException();
	}

	public void Show(WindowManager parentWindowManager, string uri, NavigationParameters parameters)
	{
		var (windowManager, window) = PrepareWindowAndManager(parentWindowManager, uri, parameters);

		window.Show();
	}

	/// <summary>
	/// Matches the first tracked window whose navigation URI string equals uri exactly.
	/// </summary>
	public bool TryActivateExisting(string uri)
	{
		var window = _windowsByWindowManager.Values
			.FirstOrDefault(entry => entry.Context?.Uri?.OriginalString == uri)?.Window;

		if (window == null)
		{
			return false;
		}

		// Activate does not restore a minimized window, so it is un-minimized first.
		if (window.WindowState == WindowState.Minimized)
		{
			window.WindowState = WindowState.Normal;
		}

		window.Activate();
		return true;
	}

	/// <summary>
	/// Asks every open window's view and view model before shutdown, and returns false at the first
	/// veto.
	/// </summary>
	public bool ConfirmCloseOpenWindows()
	{
		foreach (var entry in _windowsByWindowManager.Values.ToList())
		{
			// Pushes the focused control's pending edit into its source so the confirmation sees
			// it.
			CommitFocusedElement(entry.Window);

			var windowRegionManager = RegionManager.GetRegionManager(entry.Window);
			var contentView = windowRegionManager == null ? null : GetWindowContentView(windowRegionManager);
			if (contentView == null)
			{
				continue;
			}

			// A view that is its own DataContext would appear twice here; Distinct asks it only
			// once.
			foreach (var confirmer in new[] { contentView as IConfirmNavigationRequest, (contentView as FrameworkElement)?.DataContext as IConfirmNavigationRequest }
				         .Where(confirmer => confirmer != null)
				         .Distinct())
			{
				// Only a callback that runs synchronously can set this; if it has not run yet,
				// null counts as allowed.
				bool? canClose = null;
				confirmer.ConfirmNavigationRequest(entry.Context, result =>
				{
					canClose = result;
				});

				if (canClose == false)
				{
					return false;
				}
			}
		}

		return true;
	}

	public object ShowDialog(WindowManager parentWindowManager, string uri, NavigationParameters parameters)
	{
		var (windowManager, window) = PrepareWindowAndManager(parentWindowManager, uri, parameters);

		// Exemptions wait for the dialog to render, by which time the other windows have already
		// been disabled.
		window.ContentRendered += OnModalDialogContentRendered;
		_modalWindows.Add(window);

		try
		{
			window.ShowDialog();
		}
		finally
		{
			window.ContentRendered -= OnModalDialogContentRendered;
			_modalWindows.Remove(window);
			// Runs after removal so the closed dialog is no longer treated as active.
			RestoreInteractiveWindows();
		}

		// The manager leaves the map when the window closes but still holds the data the view set.
		return windowManager.ReturnData;
	}
	
	private void OnModalDialogContentRendered(object sender, EventArgs e)
	{
		if (sender is not Window dialog)
		{
			return;
		}

		ApplyStayInteractiveExemptions(dialog);
		// The queued second pass at Input priority re-enables windows that are disabled again by
		// work still pending after rendering.
		dialog.Dispatcher.BeginInvoke(new Action(() => ApplyStayInteractiveExemptions(dialog)), System.Windows.Threading.DispatcherPriority.Input);
	}

	private void ApplyStayInteractiveExemptions(Window dialog)
	{
		foreach (var stayInteractiveWindow in StayInteractiveWindows())
		{
			// The dialog and its owners stay disabled; enabling an owner would let the user act on
			// the window the dialog is blocking.
			if (ReferenceEquals(stayInteractiveWindow, dialog) || IsInOwnerChain(dialog, stayInteractiveWindow))
			{
				continue;
			}

			EnableWindowSafe(stayInteractiveWindow);
		}
	}

	/// <summary>
	/// After a dialog closes, nested dialogs that are still open are re-enabled. With none left,
	/// every opt-in window is enabled; otherwise exemptions are reapplied against each remaining
	/// dialog.
	/// </summary>
	private void RestoreInteractiveWindows()
	{
		foreach (var modal in _modalWindows)
		{
			EnableWindowSafe(modal);
		}

		if (_modalWindows.Count == 0)
		{
			foreach (var window in StayInteractiveWindows())
			{
				EnableWindowSafe(window);
			}

			return;
		}

		foreach (var modal in _modalWindows)
		{
			ApplyStayInteractiveExemptions(modal);
		}
	}

	/// <summary>
	/// Iterates the map lazily, so callers must not add or remove windows while enumerating.
	/// </summary>
	private IEnumerable<GenericWindow> StayInteractiveWindows()
	{
		foreach (var entry in _windowsByWindowManager.Values)
		{
			if (entry.Window is GenericWindow window && window.StaysInteractiveDuringModalDialogs)
			{
				yield return window;
			}
		}
	}

	/// <summary>
	/// Walks Owner upward from the dialog's owner; the dialog itself is not part of the chain.
	/// </summary>
	private static bool IsInOwnerChain(Window dialog, Window ancestor)
	{
		for (var current = dialog.Owner; current != null; current = current.Owner)
		{
			if (ReferenceEquals(current, ancestor))
			{
				return true;
			}
		}

		return false;
	}

	private static void EnableWindowSafe(Window window)
	{
		if (window == null)
		{
			return;
		}

		var hwnd = new WindowInteropHelper(window).Handle;
		// No handle exists before SourceInitialized or after the window is destroyed.
		if (hwnd == IntPtr.Zero)
		{
			return;
		}

		EnableWindow(hwnd, true);
	}
	
	/// <summary>
	/// Builds, tracks and navigates the window but does not show it; the caller chooses Show or
	/// ShowDialog. Throws if no view lands in the content region.
	/// </summary>
	private Tuple<WindowManager, System.Windows.Window> PrepareWindowAndManager(WindowManager parentWindowManager, string uri, NavigationParameters parameters)
	{
		// Each window has its own RegionManager, scoping the view regions inside that window.
		IRegionManager windowRegionManager = null;

		try
		{
			var window = _container.Resolve<GenericWindow>();

			// If the Window is already opened, set its owner to that window
			if (_windowsByWindowManager.ContainsKey(parentWindowManager))
			{
				window.Owner = _windowsByWindowManager[parentWindowManager].Window;
			}
			else
			{
				// If the Window is not opened, set main window to owner
				window.Owner = Application.Current.MainWindow;
			}

			// Create a new region manager for a new window
			windowRegionManager = _regionManager.CreateRegionManager();

			// Set the new window's region manager to the new region manager
			RegionManager.SetRegionManager(window, windowRegionManager);
			
			RegionManagerAware.SetRegionManager(window, windowRegionManager);

			// Clear any toast messages that were from a previous use of the Owner window.
			window.Owner.ClearToasterMessages();

			// Set once a confirmation answered later allows the close, so the repeated close does
			// not ask again.
			var closeConfirmed = false;

			// Listen for the window close event to pass the view's ViewModel if it implements
			// IConfirmNavigationRequest, and to dispose of the views and regions
			window.Closing += async (s, e) =>
			{
				// Order matters: the view is asked, then its view model, then OnNavigatedFrom runs
				// while bindings are still live, then the toaster and view are disposed, the
				// window is untracked, and placement is saved last.
				var window = (Window)s;
				CommitFocusedElement(window);
				var contentView = GetWindowContentView(windowRegionManager);
				// A window with no content view only needs untracking, and nothing can veto its
				// close.
				if (contentView == null)
				{
					var kv = _windowsByWindowManager.FirstOrDefault(kv => kv.Value.Window == window);
					if (kv.Key != null)
					{
						_windowsByWindowManager.Remove(kv.Key);
					}
					return;
				}

				var navigationEntry = FindNavigationEntryForWindow(window);
				var deferred = false;

				// Confirm if the window can close
				if (contentView is IConfirmNavigationRequest confirmNavItem && !closeConfirmed)
				{
					var tcs = new TaskCompletionSource<bool>();

					confirmNavItem.ConfirmNavigationRequest(navigationEntry.Context, allowCancel =>
					{
						tcs.SetResult(allowCancel);
					});

					// An answer that is not in yet holds the close; it is repeated once allowed.
					if (!tcs.Task.IsCompleted)
					{
						e.Cancel = true;
						deferred = true;
					}

					if (!await tcs.Task)
					{
						e.Cancel = true;
						return;
					}
				}

				// The view model is asked even after its view agreed; either one can cancel.
				if (contentView is FrameworkElement frameworkElement && frameworkElement.DataContext is IConfirmNavigationRequest confirmNavItemVM && !closeConfirmed)
				{
					var tcs = new TaskCompletionSource<bool>();

					confirmNavItemVM.ConfirmNavigationRequest(navigationEntry.Context, allowCancel =>
					{
						tcs.SetResult(allowCancel);
					});

					if (!tcs.Task.IsCompleted)
					{
						e.Cancel = true;
						deferred = true;
					}

					if (!await tcs.Task)
					{
						e.Cancel = true;
						return;
					}
				}

				if (deferred)
				{
					closeConfirmed = true;
					window.Close();
					return;
				}

				// Allow confirmed views to save state while their controls are still bound.
				TryOnNavigatedFrom(contentView, navigationEntry.Context);

				// Clear any toast messages of this window.
				window.ClearToasterMessages();

				// Destroy the Toaster singleton view to dispose its ViewModel and message-lifetime timers.
				window.TryDisposeToaster();
				
				// Disposal comes after OnNavigatedFrom so views can save state before teardown.
				TryDispose(contentView);

				// Placement below is saved under the uri captured at creation, so all windows of
				// one view share one record.
				var win = _windowsByWindowManager.FirstOrDefault(kv => kv.Value.Window == window);
				if (win.Key != null)
				{
					_windowsByWindowManager.Remove(win.Key);
				}
				
				// Save size and position
				SaveSizeAndPosition(window, uri);
			};

			// The manager is the map key, and it is what views use to close their window or return
			// data from it.
			WindowManager windowManager = new(this);

			// Only reaches a view model set as the window's own DataContext.
			SetWindowManager(window, windowManager);

			// Mark navigation parameters that this is a new window being opened
			(parameters as ParametersBase)?.Add("_isWindow", true);

			// Get the window's region
			var windowContentRegion = windowRegionManager.Regions["WindowContentRegion"];

			// Create a new navigation context
			var navigationContext = new NavigationContext(windowContentRegion.NavigationService, new Uri(uri, UriKind.Relative), parameters);

			// Keep track of this window for reference (closing the window, etc)
			_windowsByWindowManager.Add(windowManager, new WindowNavigationEntry(window, navigationContext));

			// Create a scoped Toaster singleton inside the new window's container so the
			// window stacks will align with this window's top-right corner.
			window.CreateAndSetToaster();

			// Navigate to the view homed in the window content region
			Exception? navigationError = null;
			// The callback only records an error for the exception below; an empty region after
			// the call is what signals failure.
			windowRegionManager.RequestNavigate("WindowContentRegion", uri, result =>
			{
				if (result.Error != null)
				{
					navigationError = result.Error;
				}
			}, parameters);

			// Load the last window size and position for the view, or center it on its owner for a new window.
			LoadSizeAndPosition(uri, window);

			var item = windowContentRegion.Views.FirstOrDefault();
			if (item == null)
			{
				// Surface navigation failures (e.g. ViewModel constructor threw)
				// so windows that fail to open can be diagnosed.
				try
				{
					// With no content view, the Closing handler takes its early branch, which
					// removes this window from the map.
					window.Close();
				}
				catch (Exception)
				{
					// Ignore secondary failures.
				}

				// The navigation error, if any, becomes the inner exception.
				throw new Exception("No views in the content region were found. Did you register the view for navigation in the bootstrapper?", navigationError);
			}

			// Bind the View's ViewModel property called "Title" to the window title of the containing window.
			BindViewModelTitlePropertyToWindowTitle(window, item);

			// Must follow navigation so the view and its DataContext are known.
			MarkStayInteractive(window, item);

			// Return the new tuple that contains the window manager and the new window reference.
			return Tuple.Create(windowManager, (Window)window);
		}
		catch (Exception)
		{
			throw;
		}
	}

	/// <summary>
	/// Closing does not move focus, so bindings that update on LostFocus would otherwise keep the
	/// last edit out of the source.
	/// </summary>
	private static void CommitFocusedElement(Window window)
	{
		if (FocusManager.GetFocusedElement(window) is not FrameworkElement element)
		{
			return;
		}

		if (element is System.Windows.Controls.TextBox textBox)
		{
			textBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty)?.UpdateSource();
			return;
		}

		// For other controls, updates bindings on each dependency property exposed as a public
		// static property of the element's type.
		var bindingProperties = element.GetType()
			.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
			.Where(p => typeof(DependencyProperty).IsAssignableFrom(p.PropertyType));
		foreach (var propertyInfo in bindingProperties)
		{
			if (propertyInfo.GetValue(null) is not DependencyProperty dependencyProperty)
			{
				continue;
			}

			element.GetBindingExpression(dependencyProperty)?.UpdateSource();
		}
	}

	/// <summary>
	/// Disposes the view if it implements IDisposable. This happens when the window is closed.
	/// </summary>
	private void TryDispose(object contentView)
	{
		if (contentView is IDisposable dContentView)
		{
			dContentView.Dispose();
		}
	}

	private static void MarkStayInteractive(Window window, object view)
	{
		if (window is not GenericWindow genericWindow)
		{
			return;
		}

		if (view is not IStaysInteractiveDuringModalDialogs
		    && view is not FrameworkElement { DataContext: IStaysInteractiveDuringModalDialogs })
		{
			return;
		}

		genericWindow.StaysInteractiveDuringModalDialogs = true;
	}

	private void BindViewModelTitlePropertyToWindowTitle(Window window, object item)
	{
		var frameworkElement = item as FrameworkElement;
		// Binds to the view model instance, so the title follows its Title changes. No binding is
		// made when DataContext is null.
		if (frameworkElement.DataContext != null)
		{
			BindingOperations.SetBinding(window, System.Windows.Window.TitleProperty, new System.Windows.Data.Binding("Title") { Source = frameworkElement.DataContext });
		}
	}

	/// <summary>
	/// Returns null when the region was never created.
	/// </summary>
	private object GetWindowContentView(IRegionManager windowRegionManager)
	{
		if (!windowRegionManager.Regions.ContainsRegionWithName("WindowContentRegion"))
		{
			return null;
		}

		return windowRegionManager.Regions["WindowContentRegion"].Views.FirstOrDefault();
	}

	/// <summary>
	/// Returns null when the window is no longer tracked.
	/// </summary>
	private WindowNavigationEntry FindNavigationEntryForWindow(Window window)
	{
		return _windowsByWindowManager.Values
			.ToList()
			.FirstOrDefault(entry => entry.Window == window);
	}

	private void TryOnNavigatedFrom(object item, NavigationContext context)
	{
		if (item is INavigationAware navigationAware)
		{
			navigationAware.OnNavigatedFrom(context);
		}

		if (item is FrameworkElement frameworkElement && frameworkElement.DataContext is INavigationAware dataContextAware)
		{
			dataContextAware.OnNavigatedFrom(context);
		}
	}

	/// <summary>
	/// Closing the window runs the Closing handler, so views can still veto. An unknown manager is
	/// ignored.
	/// </summary>
	public void GoBack(WindowManager windowManager)
	{
		_windowsByWindowManager.TryGetValue(windowManager, out var value);

		if (value == null)
		{
			return;
		}

		value.Window.Close();
	}

	private void SetWindowManager(FrameworkElement view, IWindowManager windowManager)
	{
		//Set WindowManager property in the container view's ViewModel
		if (view.DataContext is IWindowManagerAware windowManagerAwareVM)
		{
			windowManagerAwareVM.WindowManager = windowManager;
		}
	}

	/// <summary>
	/// Order matters: view design size first, then saved size, then minimums, so minimums win.
	/// Example: a saved width of 500 with a minimum of 600 opens at 600.
	/// </summary>
	public void LoadSizeAndPosition(string key, Window window, bool centerScreen = false)
	{
		// First, size the window from the view's WindowSize attached properties so SizeToContent
		// (and the window's initial layout) reflect the view's design size. This also ensures the
		// restore/center fallbacks below operate against the correct dimensions.
		ApplyViewPropertySize(window);

		var loaded = _formSettingService.Load(key);
		if (loaded != null)
		{
			ApplySavedSizePreShow(window, loaded);
			window.WindowStartupLocation = WindowStartupLocation.Manual;
		}
		else if (centerScreen)
		{
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
		}
		else
		{
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}

		ApplyMinimumConstraints(window);
		HookPlacementOnSourceInitialized(window, loaded);
	}

	private void ApplyViewPropertySize(Window window)
	{
		var dataContext = GetWindowContentElement(window);
		if (dataContext == null)
		{
			return;
		}

		var viewHeight = (double)dataContext.GetValue(WindowSize.WindowHeightProperty);
		var viewWidth = (double)dataContext.GetValue(WindowSize.WindowWidthProperty);

		// Both values must be positive; setting only one falls through to the default size.
		if (viewWidth > 0 && viewHeight > 0)
		{
			window.Width = viewWidth;
			window.Height = viewHeight;
			return;
		}

		// View's properties default to 0 when not set; fall back to a sensible size.
		if (double.IsNaN(window.Width) || double.IsNaN(window.Height))
		{
			// Applied only while the window has no explicit size.
			window.Width = 1200;
			window.Height = 800;
		}
	}

	private void ApplySavedSizePreShow(Window window, FormPosition saved)
	{
		// A non-positive saved dimension keeps the size already applied; position and state are
		// always restored.
		if (saved.Width > 0)
		{
			window.Width = saved.Width;
		}

		if (saved.Height > 0)
		{
			window.Height = saved.Height;
		}

		window.Left = saved.Left;
		window.Top = saved.Top;
		window.WindowState = saved.WindowState;
	}

	/// <summary>
	/// Placement needs an HWND, which exists only from SourceInitialized on.
	/// </summary>
	private void HookPlacementOnSourceInitialized(Window window, FormPosition? saved)
	{
		void ApplyPlacement()
		{
			// A showCmd means the record carries a full placement; any missing Normal edge
			// defaults to 0.
			if (saved?.ShowCmd != null)
			{
				// Restore the full restore rect + show state atomically before the window is
				// shown, so Maximized/Minimized/Restored are all set by a single SetWindowPlacement.
				var placement = new WINDOWPLACEMENT
				{
					showCmd = saved.ShowCmd.Value,
					normalPosition = new RECT(
						saved.NormalLeft ?? 0,
						saved.NormalTop ?? 0,
						saved.NormalRight ?? 0,
						saved.NormalBottom ?? 0)
				};

				WindowPlacementInterop.ApplyPlacement(window, placement);
			}
			else
			{
				// No saved placement yet; re-apply the current placement so the window
				// is clamped to the work area in case the saved monitor is gone.
				WindowPlacementInterop.EnsureOnScreen(window);
			}
		}

		// If a handle already exists, placement is applied now; otherwise it is applied once on
		// SourceInitialized and the handler is unhooked.
		var handle = new WindowInteropHelper(window).Handle;
		if (handle != IntPtr.Zero)
		{
			ApplyPlacement();
			return;
		}

		void OnSourceInitialized(object? sender, EventArgs e)
		{
			window.SourceInitialized -= OnSourceInitialized;
			ApplyPlacement();
		}

		window.SourceInitialized += OnSourceInitialized;
	}

	// Min* constraints ride on the Window so resizing always keeps the view comfortably usable.
	private void ApplyMinimumConstraints(Window window)
	{
		var dataContext = GetWindowContentElement(window);
		if (dataContext == null)
		{
			return;
		}

		// Zero means unset, as with the window size.
		var minHeight = (double)dataContext.GetValue(WindowSize.WindowMinHeightProperty);
		var minWidth = (double)dataContext.GetValue(WindowSize.WindowMinWidthProperty);

		if (minWidth > 0)
		{
			window.MinWidth = minWidth;
			// Raising Width to the minimum also overrides a smaller saved size.
			if (window.Width < minWidth)
			{
				window.Width = minWidth;
			}
		}

		if (minHeight > 0)
		{
			window.MinHeight = minHeight;
			if (window.Height < minHeight)
			{
				window.Height = minHeight;
			}
		}
	}

	private DependencyObject GetWindowContentElement(Window window)
	{
		return FindContentRegionControl(window)?.Content as DependencyObject;
	}

	/// <summary>
	/// Searches the logical tree depth-first and returns the first ContentControl named as the
	/// region.
	/// </summary>
	private ContentControl FindContentRegionControl(DependencyObject root)
	{
		if (root == null)
		{
			return null;
		}

		if (root is ContentControl cc &&
		    RegionManager.GetRegionName(cc) == "WindowContentRegion")
		{
			return cc;
		}

		foreach (var child in LogicalTreeHelper.GetChildren(root))
		{
			if (child is not DependencyObject descendant)
			{
				continue;
			}

			var found = FindContentRegionControl(descendant);
			if (found != null)
			{
				return found;
			}
		}

		return null;
	}

	public void SaveSizeAndPosition(Window window, string key)
	{
		var saved = new FormPosition
		{
			WindowState = window.WindowState
		};

		// RestoreBounds holds the normal-state rect even when the window is maximized or
		// minimized; it is empty if the window was never shown.
		var restoreBounds = window.RestoreBounds;
		if (!restoreBounds.IsEmpty)
		{
			saved.Left = restoreBounds.Left;
			saved.Top = restoreBounds.Top;
			saved.Width = restoreBounds.Width;
			saved.Height = restoreBounds.Height;
		}
		else
		{
			saved.Left = window.Left;
			saved.Top = window.Top;
			saved.Width = window.Width;
			saved.Height = window.Height;
		}

		// Full placement in one record (monitor-aware) so load/close does not split state
		// or scatter normal position across separate fields only.
		if (WindowPlacementInterop.TryGetPlacement(window, out var placement))
		{
			saved.ShowCmd = placement.showCmd;
			saved.NormalLeft = placement.normalPosition.Left;
			saved.NormalTop = placement.normalPosition.Top;
			saved.NormalRight = placement.normalPosition.Right;
			saved.NormalBottom = placement.normalPosition.Bottom;
		}

		_formSettingService.Save(saved, key);
	}
	
}
