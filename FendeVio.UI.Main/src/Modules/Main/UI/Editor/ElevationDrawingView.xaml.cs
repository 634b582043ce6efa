using devDept.Eyeshot.Control;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToastNotifications.Messages;
using FendeVio.Core.Infrastructure;
using FendeVio.Modules.Main.Services;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Modules.Main.UI.Common;
using FendeVio.Modules.Main.UI.Editor.ToolTabs;
using Drawing = System.Drawing;
using Eyeshot = devDept.Eyeshot;
using Media = System.Windows.Media;

namespace FendeVio.Modules.Main.UI.Editor
{
	public partial class ElevationDrawingView : UserControl, INavigationAware, IDisposable
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IErrorLogger _errorLogger;
		private readonly IUserSettingsService _userSettingsService;
		private readonly IAppService _appService;
		private readonly ILoggerFactory _loggerFactory;
		private readonly ILogger _logger;

		private DrawingViewportLayout DesignControl;
		private ToolBarButton MeasureButton;

		public ElevationWrapper ElevationWrapper { get; private set; }

		public ElevationDrawingView(IAppService appService, IEventAggregator eventAggregator, IErrorLogger errorLogger, IUserSettingsService userSettingsService, ILoggerFactory loggerFactory)
		{
			// Resolve logger from factory to get proper ElevationDrawingView logger
			_loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
			_logger = _loggerFactory.CreateLogger<ElevationDrawingView>();

			Loaded += ElevationDrawingView_Loaded; // was added for Design Control.  Leave this here.
			InitializeComponent();
			_appService = appService;
			_eventAggregator = eventAggregator;
			_errorLogger = errorLogger;
			_userSettingsService = userSettingsService;
			_logger.LogInformation("*** Drawing host '{EdvHash}' constructed", GetHashCode());
		}

		private void InitializeDesignControl(DrawingViewportLayout design)
		{
			try
			{
				// These bindings resolve against the inherited DataContext.
				// ResetZoomOnEntityUpdate and ExportInvisibleLayers flow only from the control to
				// the view model; entities and drawing settings flow both ways.
				design.SetBinding(DrawingViewportLayout.ResetZoomOnEntityUpdateProperty, new Binding("ResetZoomOnEntityUpdate") { Mode = BindingMode.OneWayToSource });
				design.SetBinding(DrawingViewportLayout.EntityListProperty, new Binding("Entities") { Mode = BindingMode.TwoWay });
				design.SetBinding(DrawingViewportLayout.DrawingSettingsProperty, new Binding("RoamingDrawingSettings") { Mode = BindingMode.TwoWay });
				design.SetBinding(DrawingViewportLayout.ExportInvisibleLayersProperty, new Binding("ExportInvisibleLayers") { Mode = BindingMode.OneWayToSource });

				InitializeScene();

				// The tab may have lost focus between construction and first render, so the active
				// drawing is only announced if this tab's elevation is still the active one.
				if(_appService.ActiveElevation == ElevationWrapper)
				{
					_logger.LogInformation("Still active elevation, ensuring this is the active drawing");
					EnsureThisIsTheActiveDrawing();
				}
				else
				{
					_logger.LogInformation("No longer active elevation, skipping active drawing setup");
				}
			}
			catch(Exception ex)
			{
				_errorLogger.Catch2(ex);
				if (DataContext is ElevationDrawingViewModel vm && vm.QuickToaster != null)
				{
					vm.QuickToaster.ShowError("Error initializing drawing.\r\nTry closing and reopening the drawing window tab.");
				}
			}
		}

		private void CreateToolbarAndViewport(DrawingViewportLayout design)
		{
			try
			{
				Eyeshot.Control.ToolBar tb = new Eyeshot.Control.ToolBar();
				tb.Position = Eyeshot.Control.ToolBar.positionType.HorizontalTopRight;

				// Create the image for the measure button.
				BitmapImage iconTextbox = new BitmapImage();
				iconTextbox.BeginInit();
				iconTextbox.UriSource = new Uri("pack://application:,,,/FendeVio.UI.Main;component/Resources/measureroll.png");
				iconTextbox.EndInit();

				// Customize the default toolbar
				MeasureButton = new ToolBarButton(iconTextbox, "MeasureButton", "Measure" +
					"\r\nEsc = Undo last point or exit" +
					"\r\nC = Copy total" +
					"\r\nHold Ctrl = Disable snap" +
					"\r\nHold Z = Lock Y" +
					"\r\nHold X = Lock X", ToolBarButton.styleType.ToggleButton, true);

				tb.Buttons = new ToolBarButtonList(tb, new[]
				{
					MeasureButton,
					new ZoomFitToolBarButton(),
					new ZoomWindowToolBarButton(),
					new ZoomToolBarButton(),
					new PanToolBarButton()
				}
				);

				// Index 0 is MeasureButton from the list above; SetDrawingBackground also relies
				// on index 0 being the measure button when it swaps the icon.
				tb.Buttons[0].Click += MeasureButton_Click;

				// Set the pan button tooltip
				var pb = tb.Buttons.OfType<PanToolBarButton>().FirstOrDefault();
				if (pb != null)
				{
					pb.ToolTipText = "Pan - (Short Cut) hold right mouse button over drawing to pan.";
				}

				// Create the viewport
				Viewport view = new Viewport()
				{
					Background = new BackgroundSettings
					{
						StyleMode = devDept.Graphics.backgroundStyleType.LinearGradient,
						TopColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)) // Black
					}
				};

				view.Camera.ProjectionMode = Eyeshot.projectionType.Orthographic;
				// Panning is bound to the right button with no modifier, matching the pan tooltip
				// text, and rotation is turned off so the orthographic elevation stays flat.
				view.Pan.MouseButton = new Eyeshot.Control.MouseButton(Eyeshot.Control.mouseButtonsZPR.Right, Eyeshot.Control.modifierKeys.None);
				view.Rotate.Enabled = false;

				view.ToolBars.Add(tb);

				// Make the view live
				design.Viewports.Add(view);
			}
			catch (Exception ex)
			{
				_errorLogger.Catch2(ex);
				if (DataContext is ElevationDrawingViewModel vm && vm.QuickToaster != null)
				{
					vm.QuickToaster.ShowError("Error loading the Toolbar.\r\nTry closing and reopening the drawing window tab.");
				}
			}
		}

		private void ElevationDrawingView_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				if (DesignControl != null)
				{
					_logger.LogDebug("ElevationDrawingView_Loaded Design control '{DesignControlHash}' already exists. Do Nothing.", DesignControl.GetHashCode());
					return;
				}

				_logger.LogDebug("ElevationDrawingView_Loaded '{EdvHash}'", GetHashCode());

				DesignControl = new DrawingViewportLayout();
				// The view owns a single design control for its lifetime; the null check above
				// stops a second Loaded event (for example after the tab is re-shown) from
				// building a second control and viewport.
				_logger.LogDebug("*** Design control '{DesignControlHash}' constructed for drawing host '{EdvHash}'.", DesignControl.GetHashCode(), GetHashCode());

				// Create and set the typed logger for DrawingViewportLayout
				var drawingViewportLayoutLogger = _loggerFactory.CreateLogger<DrawingViewportLayout>();
				DesignControl.SetLogger(drawingViewportLayoutLogger);

				DesignControl.ErrorLogger = _errorLogger;
				DesignControl.Loaded += Design_Loaded;
				DesignControl.ContentRendered += Design_ContentRendered;
				DesignControl.ErrorOccurred += Design_ErrorOccurred;

				// The toolbar and viewport are added before the control is placed in DesignHost,
				// so the first render already has the measure button at index 0 and right-button
				// panning.
				CreateToolbarAndViewport(DesignControl);

				DesignControl.PreviewMouseMove += DesignControl_PreviewMouseMove;

				// Placing the control in the visual tree is what leads to ContentRendered, and
				// only then are bindings, scene setup and the PreviewMouseDown handler attached.
				DesignHost.Content = DesignControl;

				_logger.LogDebug("ElevationDrawingView_Loaded {DrawingViewHash} completed", GetHashCode());
			}
			catch (Exception ex)
			{
				_errorLogger.Catch2(ex, true); // This will add the View name to the error log.
			}
		}

		private void Design_Loaded(object sender, RoutedEventArgs e)
		{
			_logger.LogDebug("Design control '{DesignControlHash}' Loaded", sender.GetHashCode());
		}

		private void Design_ContentRendered(object sender, EventArgs e)
		{
			if (sender is DrawingViewportLayout design)
			{
				_logger.LogDebug("Design_ContentRendered - Design control '{ControlHashCode}'", sender.GetHashCode());
				InitializeDesignControl(design);
				// This subscription happens only here, after rendering, which is why Dispose
				// removes it only when IsReadyForScene is set.
				design.PreviewMouseDown += DrawingViewportLayout_PreviewMouseDown;
				_logger.LogDebug("Design_ContentRendered - Design control '{ControlHashCode}' completed", sender.GetHashCode());
			}
		}

		public void Activate()
		{
			_logger.LogDebug("ElevationDrawingView.Activate '{ControlHashCode}'", GetHashCode());
			if (_appService.Job is null)
				return;

			EnsureThisIsActiveElevationAndDrawing();
		}

		private void EnsureThisIsActiveElevationAndDrawing()
		{
			_logger.LogDebug("ElevationDrawingView.EnsureThisIsActiveElevationAndDrawing '{ControlHashCode}'", GetHashCode());
			// we need the elevation, because the DrawingHost will not "appear" until the DataContext is set by navigation
			if (ElevationWrapper != null)
			{
				// Nothing is published when this elevation is already active, so repeated Activate
				// or navigation calls do not raise duplicate change events.
				if (_appService.ActiveElevation?.Id != ElevationWrapper?.Id)
				{
					_logger.LogDebug("ElevationDrawingView.EnsureThisIsActiveElevationAndDrawing: Set active elevation and active drawing'");
					// The active elevation is set before the event is published so subscribers
					// reading IAppService see the new value.
					_appService.SetActiveElevation(ElevationWrapper);
					_eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(ElevationWrapper);
					EnsureThisIsTheActiveDrawing();
					return;
				}
			}

			_logger.LogDebug("ElevationDrawingView.EnsureThisIsActiveElevationAndDrawing: Still initializing. Do nothing.'");
		}

		private void EnsureThisIsTheActiveDrawing()
		{
			// Until the scene is ready the drawing is published as null, so listeners clear any
			// reference to a previous drawing instead of using a control that is not initialized.
			if(DesignControl != null && DesignControl.IsReadyForScene)
			{
				_logger.LogInformation("DesignControl is ready, publishing ActiveDrawingChangedEvent - DesignControl: {DesignControlHash}", DesignControl.GetHashCode());
				_eventAggregator.GetEvent<ActiveDrawingChangedEvent>().Publish(new ActiveDrawingChangedEventArgs(DesignControl, DataContext as ElevationDrawingViewModel));
				return;
			}

			// Publish a null drawing when the drawing is not ready
			_logger.LogWarning("DesignControl is not ready, publishing null ActiveDrawingChangedEvent");
			_eventAggregator.GetEvent<ActiveDrawingChangedEvent>().Publish(new ActiveDrawingChangedEventArgs(null, null));
		}

		public void Deactivate()
		{
			if (ElevationWrapper != null)
			{
				// Only the tab whose elevation is currently active clears it; deactivating another
				// tab leaves the active elevation untouched.
				if (_appService.ActiveElevation?.Id == ElevationWrapper.Id)
				{
					_appService.SetActiveElevation(null);
					_eventAggregator.GetEvent<ActiveElevationChangedEvent>().Publish(null);
					// The drawing is published as null but the view model is still passed, unlike
					// the not-ready case, which passes null for both.
					_eventAggregator.GetEvent<ActiveDrawingChangedEvent>().Publish(new ActiveDrawingChangedEventArgs(null, DataContext as ElevationDrawingViewModel));
				}
			}
		}

		private void InitializeScene()
		{
			try
			{
				_logger.LogDebug("InitializeScene for Design Control '{ControlHashCode}'", DesignControl.GetHashCode());

				// Document and root block both use inches so measurements and display agree
				// without unit markings.
				DesignControl.Document.Units = devDept.Geometry.linearUnitsType.Inches;			// This makes the display units inches without any subscript markings.
				DesignControl.RootBlock.Units = devDept.Geometry.linearUnitsType.Inches;

				DesignControl.SetView(Eyeshot.viewType.Top);
				DesignControl.ActiveViewport.DisplayMode = Eyeshot.displayType.Rendered;
				DesignControl.ActiveViewport.Camera.ProjectionMode = Eyeshot.projectionType.Orthographic; // Orthographic (non-perspective)

				// Set the theme-aware background based on user settings
				SetDrawingBackground(DesignControl);

				DesignControl.Flat.ShowEdges = false; // diagonal sheathing lines might overwhelm the plan view.

				// The value 30 is passed straight to ZoomFit; the scene is fitted once at
				// initialization, and later refits depend on the bindings.
				DesignControl.ZoomFit(30); // Zoom so that the outer frame of the elevation reaches the screen edges.

				DesignControl.Invalidate();
			}
			catch (Exception ex)
			{
				_errorLogger.Catch2(ex);
				if (DataContext is ElevationDrawingViewModel vm && vm.QuickToaster != null)
				{
					vm.QuickToaster.ShowError("Error initializing drawing scene.\r\nTry closing and reopening the drawing window tab.");
				}
			}
		}

		private void Design_ErrorOccurred(object sender, Eyeshot.Control.Workspace.ErrorOccurredEventArgs args)
		{
			try
			{
				var design = sender as DrawingViewportLayout;
				string cameraSummary = DescribeCamera(design);

				// Camera state is captured first and logged together with the renderer message so
				// a paint error can be matched to the zoom and position at that moment.
				_logger.LogError("DesignControl '{ControlHashCode}' Error: {Message}; camera=[{Camera}]; {StackTrace}; {Source}",
					sender.GetHashCode(), args.Message, cameraSummary, args.StackTrace, args.ObjectNotCompiled?.ToString());

				// Snapshot the entities the renderer was drawing when the error fired.
				design?.DumpEntityDiagnostics("OnPaintError");

				// Add context to the error log with the stack trace
				_errorLogger.Log(new Exception(args.Message), new Dictionary<string, object>
				{
					{ "StackTrace", args.StackTrace },
					{ "PossibleSource", args.ObjectNotCompiled?.ToString() ?? string.Empty },
					{ "Camera", cameraSummary }
				});
			}
			catch (Exception ex)
			{
				// Errors while reporting an error are only written to the local logger, so a
				// failure here never reaches the renderer that raised the event.
				_logger.LogError("Error trying to log a Design control error: " + ex.Message);
			}
		}

		/// <summary>
		/// Safe, single-line snapshot of the viewport camera state.  Used to correlate
		/// an OnPaintError with whatever the renderer was about to draw; never throws.
		/// </summary>
		private static string DescribeCamera(DrawingViewportLayout design)
		{
			try
			{
				var vp = design?.ActiveViewport;
				var cam = vp?.Camera;
				// Returns a placeholder instead of throwing when the control, viewport or camera
				// is missing, because this runs inside the error handler.
				if (cam == null || vp == null) return "(unavailable)";
				return $"zoomFactor={cam.ZoomFactor} target={cam.Target} location={cam.Location} viewportSize=({vp.Size.Width},{vp.Size.Height})";
			}
			catch (Exception ex)
			{
				return $"(error: {ex.Message})";
			}
		}

		/// <summary>
		/// Set the drawing background to match the user's theme based on user settings.
		/// </summary>
		private void SetDrawingBackground(Design designControl)
		{
			var backgroundColor = _userSettingsService?.RoamingUserSettings?.GetDrawingSettings().DrawingBackgroundColor;

			Drawing.Color color;
			// With no saved color the background falls back to black and the default white measure
			// icon is kept.
			if (backgroundColor != null)
			{
				color = _userSettingsService.RoamingUserSettings.GetDrawingSettings().DrawingBackgroundColor;

				var bestIconColor = GetBestIconColor(color);
				// Only a bright background swaps in the black measure icon; on a dark one the
				// default icon from CreateToolbarAndViewport stays.
				if (bestIconColor == Drawing.Color.Black)
				{
					// Create the BitmapImage and set its UriSource property
					BitmapImage bitmap = new BitmapImage();
					bitmap.BeginInit();
					bitmap.UriSource = new Uri("pack://application:,,,/FendeVio.UI.Main;component/Resources/measurerollblack.png");
					bitmap.EndInit();

					designControl.ToolBar.Buttons[0].Image = bitmap;
				}
			}
			else
			{
				// Default to black background
				color = Drawing.Color.Black;
			}

			// Convert to WPF SolidColorBrush
			var brush = new SolidColorBrush(Media.Color.FromArgb(color.A, color.R, color.G, color.B));

			// Set the top color (main background color) of the drawing
			designControl.ActiveViewport.Background.TopColor = brush;
		}

		/// <summary>
		/// Determines the best icon color (black or white) based on the background color.
		/// </summary>
		/// <param name="backgroundColor">The background color to evaluate</param>
		/// <returns>Black or White, whichever is more visible on the background</returns>
		public static Drawing.Color GetBestIconColor(Drawing.Color backgroundColor)
		{
			// Channels are scaled to 0..1 before weighting, and the weights add up to 1, so
			// luminance also stays within 0..1.
			double r = backgroundColor.R / 255.0;
			double g = backgroundColor.G / 255.0;
			double b = backgroundColor.B / 255.0;

			// Luminance formula for RGB
			double luminance = 0.2126 * r + 0.7152 * g + 0.0722 * b;

			// If luminance is high (bright background), use black icon; otherwise use white
			return luminance > 0.5 ? Drawing.Color.Black : Drawing.Color.White;
		}

		public void Dispose()
		{
			if (DesignControl != null)
			{
				// unsubscribe from Design events
				_logger.LogDebug("ElevationDrawingView.Dispose - unsubscribing");
				DesignControl.Loaded -= Design_Loaded;
				DesignControl.ContentRendered -= Design_ContentRendered;
				DesignControl.ErrorOccurred -= Design_ErrorOccurred;
				DesignControl.PreviewMouseMove -= DesignControl_PreviewMouseMove;

				// Only unsubscribe from PreviewMouseDown if we initialized the design control
				if (DesignControl.IsReadyForScene)
				{
					DesignControl.PreviewMouseDown -= DrawingViewportLayout_PreviewMouseDown;
				}

				DesignControl.Dispose();
			}

			// Clearing Content detaches the disposed control and the overlay from the visual tree.
			Content = null;
		}

		#region Middle Mouse Button Zoom Window Fix

		/// <summary>
		/// Intercepts middle mouse button clicks to prevent zoom window functionality.
		/// This prevents the default Eyeshot middle-click zoom window behavior from interfering with measurement operations.
		/// </summary>
		/// <param name="sender">The object that raised the event, typically the drawing viewport layout.</param>
		/// <param name="e">The mouse button event arguments containing information about the middle button click.</param>
		private void DrawingViewportLayout_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// This runs in the preview phase, so marking the event handled stops Eyeshot from
			// seeing any press while the middle button is down.
			if (e.MiddleButton == MouseButtonState.Pressed)
			{
				// Prevent the middle-click zoom window functionality
				e.Handled = true;
			}
		}

		#endregion

		#region Measure Readout Canvas

		/// <summary>
		/// Keeps the measurement readout near the mouse pointer (down-right),
		/// flipping to the up-left when it would run off the drawing surface.
		/// </summary>
		private void DesignControl_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			UpdateMeasureReadoutPosition(e.GetPosition(MeasureOverlayCanvas));
		}

		private void UpdateMeasureReadoutPosition(Point pointer)
		{
			var vm = DataContext as ElevationDrawingViewModel;
			// The readout is only positioned while the view model shows it; hidden readouts are
			// not measured.
			if (vm == null || !vm.IsMeasureReadoutVisible) return;

			// Measure the readout's rendered size and keep it fully inside
			// the drawing surface when it would run off an edge.
			MeasureReadout.UpdateLayout();
			double w = MeasureReadout.ActualWidth;
			double h = MeasureReadout.ActualHeight;
			double cw = MeasureOverlayCanvas.ActualWidth;
			double ch = MeasureOverlayCanvas.ActualHeight;

			double left = pointer.X + 16;
			double top = pointer.Y + 16;
			// Example: canvas 800 wide, readout 120 wide, pointer at x=700. 700+16+120+4 is
			// greater than 800, so left flips to 700-120-16 = 564.
			if (left + w + 4 > cw) left = pointer.X - w - 16;
			if (top + h + 4 > ch) top = pointer.Y - h - 16;

			// Max keeps the upper bound at least 4, so when the canvas is smaller than the readout
			// it is pinned at the 4 pixel margin rather than placed off the surface.
			double maxLeft = Math.Max(4, cw - w - 4);
			double maxTop = Math.Max(4, ch - h - 4);
			left = Math.Max(4, Math.Min(left, maxLeft));
			top = Math.Max(4, Math.Min(top, maxTop));

			Canvas.SetLeft(MeasureReadout, left);
			Canvas.SetTop(MeasureReadout, top);
		}

		#endregion

		public void OnNavigatedTo(NavigationContext navigationContext)
		{
			// The elevation comes from the "elevation" navigation parameter; if it is missing the
			// wrapper is null and the call below does nothing.
			ElevationWrapper = navigationContext.Parameters.GetValue<ElevationWrapper>("elevation");
			EnsureThisIsActiveElevationAndDrawing();
		}

		public bool IsNavigationTarget(NavigationContext navigationContext)
		{
			// The decision is delegated to the view model, which must implement INavigationAware
			// or the cast throws.
			return ((INavigationAware)DataContext).IsNavigationTarget(navigationContext);
		}

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		private void MeasureButton_Click(object sender, EventArgs e)
		{
			ElevationDrawingViewModel vm = DataContext as ElevationDrawingViewModel;

			// manual toggle
			if (MeasureButton != null)
				MeasureButton.Pushed = false;

			// The presence of a behavior acts as the toggle: none adds the measure tool, and an
			// existing one is removed.
			if (vm.Behavior == null)
				vm.AddMeasureToolBehavior();
			else
				vm.RemoveMeasureToolBehavior();
		}
	}
}
