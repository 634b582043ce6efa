using devDept.Geometry;
using FendeVio.Models;
using FendeVio.Core.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using FendeVio.Core.Metadata;
using FendeVio.Core.Infrastructure.Diagnostics;
using Microsoft.Extensions.Logging;
using Point = System.Drawing.Point;
using FendeVio.Modules.Main.Services.Drawings;


namespace FendeVio.Modules.Main.UI.Cad
{
	/// <summary>
	/// Wraps an eyeshot design control for the drawing service
	/// </summary>
	public class DrawingViewportLayout : devDept.Eyeshot.Control.Design
	{
		private const double SNAP_SYMBOL_SIZE = 20;
		private ILogger _logger;

		// Name of the font this control is currently rendering with.
		private string _loadedFontName;

		/// <summary>
		/// Polls the active viewport's camera at a fixed interval and fires
		/// ZoomChanged only when the zoom factor changes by more than 0.001.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer _zoomMonitorTimer;
		private const int ZOOM_MONITOR_INTERVAL_MS = 100;

		public event EventHandler<double> ZoomChanged;

		/// <summary>
		/// Current zoom factor read straight from the active viewport's camera.
		/// </summary>
		public double CurrentZoomFactor => base.ActiveViewport?.Camera?.ZoomFactor ?? 1.0;

		private void StartZoomMonitoring()
		{
			if (_zoomMonitorTimer == null)
			{
				// The timer is created once and reused by later starts. It runs at Background
				// priority, so ticks wait behind input and rendering work.
				_zoomMonitorTimer = new System.Windows.Threading.DispatcherTimer(
					TimeSpan.FromMilliseconds(ZOOM_MONITOR_INTERVAL_MS),
					System.Windows.Threading.DispatcherPriority.Background,
					OnZoomMonitorTimer,
					System.Windows.Threading.Dispatcher.CurrentDispatcher);
			}
			_zoomMonitorTimer.Start();
		}

		private void StopZoomMonitoring()
		{
			_zoomMonitorTimer?.Stop();
		}

		private void OnZoomMonitorTimer(object sender, EventArgs e)
		{
			CheckForZoomChanges();
		}

		public void CheckForZoomChanges()
		{
			if (base.ActiveViewport?.Camera != null)
			{
				double currentZoom = base.ActiveViewport.Camera.ZoomFactor;
				// 0.001 tolerance filters out sub-pixel float drift during pan / camera updates.
				if (Math.Abs(currentZoom - _lastZoomFactor) > 0.001)
				{
					_lastZoomFactor = currentZoom;
					ZoomChanged?.Invoke(this, currentZoom);
				}
			}
		}

		public void ZoomFit(int margin = 0)
		{
			// Each wrapper below runs the camera change first and then checks for a zoom change,
			// so ZoomChanged fires without waiting for the next timer tick.
			base.ZoomFit(margin);
			CheckForZoomChanges();
		}

		private double _lastZoomFactor = 1.0;

		/// <summary>
		/// Checks an entity for degenerate geometry (NaN, infinite or out-of-range BoxMin/BoxMax
		/// or vertex coordinates) that would break Eyeshot's pan/zoom math during the next paint.
		/// Regenerates the entity first because Eyeshot computes BoxMin/BoxMax lazily. An entity
		/// whose check throws counts as malformed.
		/// </summary>
		public bool IsEntityGeometryMalformed(devDept.Eyeshot.Entities.Entity entity)
		{
			if (entity == null) return false;

			try
			{
				// Regenerates with a tolerance of 0.01 against this control so BoxMin and BoxMax
				// are current before they are read.
				entity.Regen(new devDept.Eyeshot.RegenParams(0.01, this));

				var min = entity.BoxMin;
				var max = entity.BoxMax;

				// A coordinate passes only if it is finite and its magnitude is at most 1e6. For
				// example, 1000000 passes, while 1000000.5, NaN and infinity each mark the entity
				// malformed.
				bool boundsBad =
					!IsFiniteAndInRange(min.X) || !IsFiniteAndInRange(min.Y) || !IsFiniteAndInRange(min.Z) ||
					!IsFiniteAndInRange(max.X) || !IsFiniteAndInRange(max.Y) || !IsFiniteAndInRange(max.Z);

				// A null Vertices array counts as valid; only the bounds are checked then.
				bool verticesBad =
					entity.Vertices != null &&
					entity.Vertices.Any(v =>
						!IsFiniteAndInRange(v.X) ||
						!IsFiniteAndInRange(v.Y) ||
						!IsFiniteAndInRange(v.Z));

				return boundsBad || verticesBad;
			}
			catch
			{
				// Any exception during regen or the checks marks the entity malformed, so it is
				// removed by the sweep rather than left to fail during paint.
				return true;
			}
		}

		/// <summary>
		/// Logs per-entity diagnostics (index, type, layer, vertex count, bounds, size, malformed
		/// flag) for both the persistent Entities and the transient TempEntities, labelled with
		/// the given stage. The entity index matches Eyeshot's iteration order.
		/// </summary>
		public void DumpEntityDiagnostics(string stage)
		{
			try
			{
				LogEntityCollection(stage + ":Entities", this.Entities);
				LogEntityCollection(stage + ":TempEntities", this.TempEntities);
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "DumpEntityDiagnostics failed at {Stage}.", stage);
			}
		}

		private void LogEntityCollection(string label, IEnumerable collection)
		{
			if (collection == null)
			{
				_logger?.LogWarning("{Label}: <null>", label);
				return;
			}

			int index = 0;
			foreach (var item in collection)
			{
				var entity = item as devDept.Eyeshot.Entities.Entity;
				// The index also advances for non-entity items, so logged indexes stay aligned
				// with positions in the collection.
				if (entity == null) { index++; continue; }

				try
				{
					entity.Regen(new devDept.Eyeshot.RegenParams(0.01, this));
					var min = entity.BoxMin;
					var max = entity.BoxMax;
					var size = entity.BoxSize;
					int vertexCount = entity.Vertices?.Length ?? 0;
					bool malformed =
						!IsFiniteAndInRange(min.X) || !IsFiniteAndInRange(min.Y) || !IsFiniteAndInRange(min.Z) ||
						!IsFiniteAndInRange(max.X) || !IsFiniteAndInRange(max.Y) || !IsFiniteAndInRange(max.Z) ||
						(entity.Vertices != null && entity.Vertices.Any(v =>
							!IsFiniteAndInRange(v.X) || !IsFiniteAndInRange(v.Y) || !IsFiniteAndInRange(v.Z)));

					// Malformed entities are logged at Warning, so they appear even when Debug
					// output is filtered out.
					_logger?.Log(malformed ? LogLevel.Warning : LogLevel.Debug,
						"{Label}[{Index}] {Type} layer={Layer} verts={Verts} min=({MinX},{MinY},{MinZ}) max=({MaxX},{MaxY},{MaxZ}) size=({SizeX},{SizeY},{SizeZ}) malformed={Malformed}",
						label,
						index,
						entity.GetType().Name,
						entity.LayerName ?? "(none)",
						vertexCount,
						min.X, min.Y, min.Z,
						max.X, max.Y, max.Z,
						size.X, size.Y, size.Z,
						malformed);
				}
				catch (Exception ex)
				{
					_logger?.LogWarning("{Label}[{Index}] {Type} threw during diagnostics: {Message}",
						label, index, entity.GetType().Name, ex.Message);
				}
				index++;
			}
		}

		/// <summary>
		/// Removes every malformed entity currently in <see cref="devDept.Eyeshot.Control.Design.TempEntities"/>
		/// so that a degenerate preview entity cannot break later camera changes, while the rest
		/// of the preview stays.
		/// </summary>
		/// <returns>The number of entities removed (0 if none were malformed or on error).</returns>
		public int RemoveMalformedTempEntities(string stage)
		{
			// The delegate tolerates TempEntities being null at removal time.
			return RemoveMalformedEntitiesFrom(
				this.TempEntities,
				remove: (e) => this.TempEntities?.Remove(e),
				noun: "temp entit",
				stage: stage);
		}

		/// <summary>
		/// Builds an in-memory list of offenders (mutating a live collection during enumeration
		/// is not allowed), removes them via the supplied delegate and logs how many were removed.
		/// </summary>
		private int RemoveMalformedEntitiesFrom(IEnumerable collection, Action<devDept.Eyeshot.Entities.Entity> remove, string noun, string stage)
		{
			try
			{
				if (collection == null) return 0;

				var offenders = new List<devDept.Eyeshot.Entities.Entity>();
				foreach (var item in collection)
				{
					var e = item as devDept.Eyeshot.Entities.Entity;
					if (e != null && IsEntityGeometryMalformed(e))
						offenders.Add(e);
				}

				// Removal happens only after enumeration has finished, using the collected list.
				foreach (var bad in offenders)
					remove(bad);

				if (offenders.Count > 0)
				{
					_logger?.LogWarning(
						"Removed {Count} malformed {Noun}{Plural} at {Stage} to prevent an Eyeshot paint overflow.",
						offenders.Count, noun, offenders.Count == 1 ? "y" : "ies", stage);
				}

				return offenders.Count;
			}
			catch (Exception ex)
			{
				_logger?.LogError(ex, "Sweeping malformed {Noun} failed at {Stage}.", noun, stage);
				// On failure 0 is returned, the same value as when nothing was malformed.
				return 0;
			}
		}

		/// <summary>
		/// Stricter than <see cref="double.IsFinite"/> — anything whose magnitude exceeds this
		/// threshold is treated as malformed, since such coordinates break Eyeshot's pan/zoom
		/// arithmetic.
		/// </summary>
		private const double MaxWorldCoordinate = 1e6;

		private static bool IsFinite(double d)
		{
			return !double.IsNaN(d) && !double.IsInfinity(d);
		}

		private static bool IsFiniteAndInRange(double d)
		{
			return IsFinite(d) && Math.Abs(d) <= MaxWorldCoordinate;
		}

		public void SetView(devDept.Eyeshot.viewType viewType)
		{
			base.SetView(viewType);
			CheckForZoomChanges();
		}

		public void ZoomWindow(Point min, Point max)
		{
			base.ZoomWindow(min, max);
			CheckForZoomChanges();
		}

		public void PerformZoomOperation(Action zoomAction)
		{
			zoomAction();
			CheckForZoomChanges();
		}

		public void HandleViewportOperation(Action viewportOperation)
		{
			viewportOperation();
			CheckForZoomChanges();
		}

		private readonly System.Drawing.Font _font = new("Segoe UI", 8.25f);

		/// <summary>
		/// Applies the configured <see cref="RoamingDrawingSettings.DefaultFontName"/> to this
		/// control's text styles. When the loaded font changed and the control is ready, the
		/// entities are regenerated so they pick up the new font without a full drawing reload.
		/// </summary>
		private void ApplyDefaultFontFromSettings()
		{
			// The previously loaded font name is passed in so the loader can report whether
			// anything changed.
			FontLoadOutcome outcome = DrawingFontLoader.Apply(
				this.TextStyles,
				DrawingSettings?.DefaultFontName,
				_loadedFontName,
				_logger);

			_loadedFontName = outcome.LoadedFontName;

			// Before the first render, only the font name is recorded; the regen waits until the
			// control is ready.
			if (outcome.Changed && IsReadyForScene)
			{
				try
				{
					// The regen covers persistent Entities only, not TempEntities.
					this.Entities.Regen(null);
					this.Invalidate();
				}
				catch (Exception ex)
				{
					_logger?.LogWarning(ex, "Regen after a drawing font change failed.");
				}
			}
		}
		/// <summary>
		/// Runs once the control has rendered for the first time: marks it ready, sets the block
		/// units, applies the default font and starts zoom monitoring.
		/// </summary>
		private void DrawingViewportLayout_ContentRendered(object sender, EventArgs e)
		{
			// The ready flag is set first so that ApplyDefaultFontFromSettings, called below, can
			// regenerate entities.
			IsReadyForScene = true;
			var hasValidRenderContext = this.RenderContext != null && this.RenderContext.IsValid();
			_logger?.LogDebug("DrawingViewportLayout_ContentRendered. IsReadyForScene = true, HasValidRenderContext = {HasValidRenderContext}", hasValidRenderContext);
			IsInitilized = true;
			//Setting default unit(in inches) for creating blocks.
			this.CurrentBlock.Units = linearUnitsType.Inches;

			// Apply the configured default font now that the control is ready.
			ApplyDefaultFontFromSettings();

			// Start zoom monitoring now that the camera exists.
			if (this.ActiveViewport?.Camera != null)
				_lastZoomFactor = this.ActiveViewport.Camera.ZoomFactor;
			StartZoomMonitoring();
		}

		/// <summary>
		/// Set to true once <see cref="devDept.Eyeshot.Control.Design.ContentRendered"/> fires
		/// for this control, meaning the underlying RenderContext exists and structural operations
		/// can safely run.
		/// </summary>
		public bool IsReadyForScene { get; private set; }

		/// <summary>
		/// Sets the logger for this drawing viewport layout instance.
		/// </summary>
		/// <param name="logger">The logger to use for diagnostics.  Must not be null.</param>
		public void SetLogger(ILogger logger)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			// The hash code lets log lines from different control instances be told apart.
			_logger.LogInformation("DrawingViewportLayout.SetLogger called for control '{ControlHasCode}'", GetHashCode());
		}

		public bool IsRenderContextValid
		{
			get
			{
				return RenderContext?.IsValid() ?? false;
			}
		}

		private bool IsInitilized { get; set; } = false;
		public IErrorLogger ErrorLogger { get; set; }

		public System.Collections.Generic.List<int> EntitiesUnderCursor = [];

		protected readonly List<DrawingSelectionBehavior> Behaviors = [];

		/// <summary>
		/// These statics are read once per process from the application resources. They require
		/// Application.Current to hold a SolidColorBrush under "BrushHint" when the type is first
		/// used.
		/// </summary>
		public static System.Windows.Media.Color mediaColor = ((System.Windows.Media.SolidColorBrush)Application.Current.Resources["BrushHint"]).Color;

		public static System.Drawing.Color DrawingColor = System.Drawing.Color.FromArgb(mediaColor.A, mediaColor.R, mediaColor.G, mediaColor.B);
		public bool IsDisposing { get; set; }

		public bool IsDoorsTabActive { get; set; }
		public bool IsGlassTabActive { get; set; }

		public DrawingViewportLayout()
		{
			_logger = null; // Will be set via SetLogger method after construction
			this.Selection.Color = System.Drawing.Color.Green;
			this.TextStyles["Default"].FontFamilyName = "Arial";
			this.Shaded.EdgeThickness = 1f;
			this.Flat.EdgeThickness = 1.0f;
			this.Flat.ShowEdges = false;
			this.VisualTextRenderingMode = TextRenderingMode.Aliased;
			this.DefaultColor = System.Drawing.Color.White;
			this.MinimumFramerate = 0;
			this.Renderer = RendererSettings.Configured;
			this.ContentRendered += DrawingViewportLayout_ContentRendered;

			DrawingHelpers.SetLineTypes(this.LineTypes, this.HatchPatterns);
			// Layers are built here from the property values present at construction.
			// OnSettingsChangedInternal rebuilds them once the control is ready.
			DrawingHelpers.AddLayers(this.Layers, this.DrawingSettings, false, default(ColorDisplay), ExportInvisibleLayers);
			DrawingHelpers.AddGlassReflectionBlock(this.Blocks);
			DrawingHelpers.AddDoorHandleBlock(this.Blocks);
			DrawingHelpers.AddDirectionArrowBlock(this.Blocks);
		}

		#region App Properties
		public static readonly DependencyProperty DrawingSettingsProperty = DependencyProperty.Register("DrawingSettings", typeof(RoamingDrawingSettings), typeof(DrawingViewportLayout),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSettingsChanged)));

		public RoamingDrawingSettings DrawingSettings
		{
			get { return (RoamingDrawingSettings)GetValue(DrawingSettingsProperty); }
			set { SetValue(DrawingSettingsProperty, value); }
		}

		public static readonly DependencyProperty ExportInvisibleLayersProperty = DependencyProperty.Register("ExportInvisibleLayers", typeof(bool), typeof(DrawingViewportLayout),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnSettingsChanged)));

		public bool ExportInvisibleLayers
		{
			get { return (bool)GetValue(ExportInvisibleLayersProperty); }
			set { SetValue(ExportInvisibleLayersProperty, value); }
		}

		private static void OnSettingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DrawingViewportLayout)d).OnSettingsChangedInternal();
		}

		/// <summary>
		/// Settings reload path: reapplies the default font, the layers and the background color.
		/// Adding layers to EyeShot triggers a full re-render, which has been seen to throw inside
		/// the renderer, so errors are caught and shown instead of propagating as an unhandled
		/// exception on the UI thread.
		/// </summary>
		internal void OnSettingsChangedInternal()
		{
			try
			{
				// After disposal starts, a settings change does nothing.
				if (IsDisposing)
					return;

				if (IsReadyForScene)
				{
					_logger?.LogDebug("Applying settings changes to design control '{ControlHashCode}'", this.GetHashCode());

					// Apply a font change before the layers are rebuilt.
					ApplyDefaultFontFromSettings();

					// The current entities are captured before the layers are rebuilt and added
					// back afterwards, then regenerated so they are drawn against the rebuilt
					// layer table.
					var entities = Entities.ToList();
					Entities.Clear();
					DrawingHelpers.AddLayers(this.Layers, DrawingSettings, IsDisposing, default(ColorDisplay), ExportInvisibleLayers);
					//For AddLayers, we have to clear all entities and readd them. I think this is due to the fact
					//that adding a new layer changes the indexes for some reason
					Entities.AddRange(entities);
					Entities.Regen();

					// With no settings the background falls back to black.
					var c = DrawingSettings?.DrawingBackgroundColor ?? System.Drawing.Color.Black;
					var brushColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
					ActiveViewport.Background.TopColor = brushColor;
				}
				else
				{
					_logger?.LogDebug("Control is not ready for settings changes '{ControlHashCode}'", this.GetHashCode());
				}
			}
			catch (Exception ex)
			{
				// Any failure in the reload path is shown to the user instead of being rethrown on
				// the UI thread.
				System.Windows.MessageBox.Show(
					"Error applying drawing settings. Please report this to CALVOBEX Support if it continues to occur.\r\n" + ex.ToString());
			}
		}

		public ObservableEntityList EntityList
		{
			get { return (ObservableEntityList)GetValue(EntityListProperty); }
			set { SetValue(EntityListProperty, value); }
		}

		public static readonly DependencyProperty EntityListProperty = DependencyProperty.Register("EntityList", typeof(ObservableEntityList), typeof(DrawingViewportLayout),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnEntityListChanged)));

		private static void OnEntityListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var sender = (DrawingViewportLayout)d;
			// Before the control is loaded a new list is ignored entirely: no CollectionChanged
			// handler is attached and nothing is copied into Entities.
			if (!sender.IsLoaded)
				return;

			var oldVal = (ObservableEntityList)e.OldValue;

			//When doing a toggle for virtual mapping, theres a fire order that doesnt work right.
			//The event seems to fire for new collection before OldValue lost its event handler. This caused
			//the old and new collection updated events to resetdrawing twice when only one fire from one collection
			//regardless is the expected behavior
			if (oldVal != null)
				oldVal.CollectionChanged -= sender.EntityCollectionChanged;

			var newVal = (ObservableEntityList)e.NewValue;
			if (newVal != null)
				newVal.CollectionChanged += sender.EntityCollectionChanged;
			else
			{
				// A null list empties the drawing and skips the malformed-entity sweep and any
				// zoom reset.
				sender.Entities?.Clear();
				sender.Invalidate();
				return;
			}


			// Without a valid render context the new list's handler is attached but its entities
			// are not copied in; only later collection changes reach Entities.
			if (sender.RenderContext != null && sender.RenderContext.IsValid())
			{
				sender.Entities.Clear();
				sender.Entities.AddRange(newVal);
				sender.Entities.Regen();

				// Sweep transient graphics right after the persistent set lands.
				sender.RemoveMalformedTempEntities("OnEntityListChanged");

				// Fits with a margin of 25 after every list replacement unless
				// ResetZoomOnEntityUpdate is false.
				if (sender.ResetZoomOnEntityUpdate)
					sender.ZoomFit(25);

				sender.Invalidate();
			}
		}
		/// <summary>
		/// When false, <see cref="EntityList"/> updates do NOT call
		/// <see cref="ZoomFit(int)"/> after the entities are added. Defaults to true.
		/// </summary>
		public bool ResetZoomOnEntityUpdate
		{
			get { return (bool)GetValue(ResetZoomOnEntityUpdateProperty); }
			set { SetValue(ResetZoomOnEntityUpdateProperty, value); }
		}

		public static readonly DependencyProperty ResetZoomOnEntityUpdateProperty = DependencyProperty.Register(
			"ResetZoomOnEntityUpdate",
			typeof(bool),
			typeof(DrawingViewportLayout),
			new PropertyMetadata(true));

		#endregion

		internal bool RemoveDrawingBehavior(DrawingSelectionBehavior b)
		{
			_logger?.LogDebug("RemoveDrawingBehavior called for behavior {BehaviorType} - IsInitialized: {IsInitialized}",
				b.GetType().Name, IsReadyForScene);

			// Returns false when the behavior was not registered.
			return Behaviors.Remove(b);
		}
		internal void AddDrawingBehavior(DrawingSelectionBehavior b)
		{
			_logger?.LogInformation("AddDrawingBehavior called for behavior {BehaviorType} - IsInitialized: {IsInitialized}, RenderContextValid: {RenderContextValid}, IsLoaded: {IsLoaded}",
				b.GetType().Name, IsReadyForScene, RenderContext?.IsValid() ?? false, IsLoaded);

			Behaviors.Add(b);

			_logger?.LogDebug("Behavior {BehaviorType} added successfully. Total behaviors: {BehaviorCount}",
				b.GetType().Name, Behaviors.Count);
		}

		public void SelectVerticals(bool select)
		{
			foreach (var item in Entities)
				if (item.EntityData is MetaVertical)
					item.Selected = select;

			Invalidate();
		}

		/// <summary>
		/// Selects or deselects entities in the drawing viewport based on the list of entities provided.
		/// This method is used for rake and civil modules to highlight selected entities.
		/// </summary>
		/// <param name="entities">The list of entities to be selected/deselected</param>
		/// <param name="select">True to select entities, false to deselect</param>
		public void SelectEntities(List<devDept.Eyeshot.Entities.Entity> entities, bool select)
		{
			foreach (var entity in entities)
			{
				if (select)
					entity.Selected = true;
				else
					entity.Selected = false;
			}

			Invalidate();
		}

		public override void Dispose()
		{
			// Stop the zoom-monitor timer before Eyeshot teardown so a
			// pending Tick can't fire on a disposed control.
			StopZoomMonitoring();

			this._logger?.LogInformation("DrawingViewportLayout Dispose called");
			base.Dispose();

			IsDisposing = true;
		}

		protected override void DrawOverlay(devDept.Eyeshot.DrawSceneParams data)
		{
			// No overlay is drawn without a valid render context, because every step below draws
			// through it.
			if (IsDisposing || RenderContext == null || !RenderContext.IsValid())
				return;

			devDept.Eyeshot.Entities.Entity nearestEntity = null;
			devDept.Geometry.Point3D wcsCoords;
			ScreenToPlane(this.mouseLocation, Plane.XY, out wcsCoords);

			// Depth testing is switched off so the overlay marks draw on top of the scene
			// geometry.
			RenderContext.SetState(devDept.Graphics.depthStencilStateType.DepthTestOff, false);

			//Behaviors provide the popup that provides info of an object when clicked and moved to
			foreach (var behavior in Behaviors)
				behavior.DrawOverlay(RenderContext, mouseLocation, wcsCoords);

			// Only the first index under the cursor is used for the nearest-vertex mark.
			if (EntitiesUnderCursor.Count() > 0)
			{
				var index = EntitiesUnderCursor[0];

				//Cannot NOT put a TryCatch here. Was getting an index out of bound crash
				try
				{
					nearestEntity = Entities[index];
					if(nearestEntity.Vertices != null && DrawingSettings.NearbyCoordinatesVisible)
						DrawPositionMark(GetClosestVertex(nearestEntity.Vertices, wcsCoords), true);
				}
				catch
				{ }
			}
			if (DrawingSettings?.CrossHairsVisible ?? false)
				DrawPositionMark(wcsCoords);

			//Draws the X/Y coordinate info by mouse cursor
			if (DrawingSettings?.CrossHairsInfoVisible ?? false)
			{
				var text = "X = " + wcsCoords.X.ToString("f2") + ", " + "Y = " + wcsCoords.Y.ToString("f2") + "\n";
				var font = new System.Drawing.Font("Tahoma", 8.25f);

				// The y value is converted with Size.Height minus the mouse y, then shifted 10
				// pixels. Example: with a height of 600 and a mouse y of 100, the text is drawn at
				// 510.
				DrawText(mouseLocation.X, Size.Height - mouseLocation.Y + 10, text, font, DrawingColor, System.Drawing.ContentAlignment.BottomLeft);
			}
			// Base overlay drawing runs after the custom marks.
			base.DrawOverlay(data);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			try
			{
				base.OnMouseUp(e);
			}
			catch (Exception ex)
			{
				// Eyeshot's MouseUp handler can throw while the control is not in a state to handle
				// interactions. A missing RenderContext is only ignored while the control is not
				// loaded or is disposing; an existing one is ignored while it is invalid. Anything
				// else is logged and reported.
				var renderContext = this.RenderContext;
				// With no render context, errors are only ignored while the control is not loaded
				// or is disposing. With a render context, errors are ignored whenever that context
				// is invalid.
				bool notReady = renderContext == null
					? (!this.IsLoaded || this.IsDisposing)
					: !renderContext.IsValid();

				if (notReady)
				{
					_logger?.LogWarning(
						"Ignoring null reference error from eyeshot OnMouseUp function because it's closing or not in valid state to handle interactions.");
				}
				else
				{
					_logger?.LogError(ex,
						"Error in OnMouseUp: ClickCount={ClickCount}, Position=({X},{Y}), Source={Source}, OriginalSource={OriginalSource}, IsInitialized={IsInitialized}, RenderContextValid={RenderContextValid}, IsLoaded={IsLoaded}, IsDisposing={IsDisposing}, EntityCount={EntityCount}, BehaviorCount={BehaviorCount}, MouseLocation=({MouseX},{MouseY}), EntitiesUnderCursorCount={EntitiesUnderCursorCount}",
						e.ClickCount, e.GetPosition(this).X, e.GetPosition(this).Y,
						e.Source?.GetType().Name, e.OriginalSource?.GetType().Name,
						IsReadyForScene, RenderContext?.IsValid() ?? false, IsLoaded, IsDisposing,
						Entities.Count, Behaviors.Count, mouseLocation.X, mouseLocation.Y, EntitiesUnderCursor.Count);

					if (ErrorLogger != null)
						ErrorLogger.Catch2(ex, true);
					else
					{
						MessageBox.Show("An error occurred while processing the MouseUp event of the drawing control. It could not be automatically reported: " + ex.Message
															+ "\r\n\r\n" + ex.StackTrace?.Substring(0, Math.Min(200, ex.StackTrace.Length)) + "...", "Drawing Control Error");
					}
				}
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			try
			{
				base.OnMouseWheel(e);

				// Read the camera directly after Eyeshot's wheel handler has
				// already applied the zoom.
				if (this.ActiveViewport?.Camera != null)
				{
					double currentZoom = this.ActiveViewport.Camera.ZoomFactor;
					// This uses the same 0.001 threshold and shared baseline as
					// CheckForZoomChanges, so the next timer tick does not report this wheel zoom
					// a second time.
					if (Math.Abs(currentZoom - _lastZoomFactor) > 0.001)
					{
						_lastZoomFactor = currentZoom;
						ZoomChanged?.Invoke(this, currentZoom);
					}
				}
			}
			catch (Exception ex)
			{
				if (ErrorLogger != null)
					ErrorLogger.Catch2(ex, true); // Report to developers via ErrorLogger
				else
					DebugTracer.Write(DebugCategory.EntityNotFound, $"Error in OnMouseWheel: {ex.Message}");
			}
		}

		public void DrawTextOutlined(int x, int y, string text, System.Drawing.Font textFont, System.Drawing.Color textColor, System.Drawing.Color outlineColor, float outlineThickness, System.Drawing.ContentAlignment textAlign)
		{
			base.DrawTextOutlined(x, y, text, textFont, textColor, outlineColor, outlineThickness, textAlign);
		}

		internal void DrawText(int x, int v1, string v2, System.Drawing.Font textFont, System.Drawing.Color textColor, System.Drawing.ContentAlignment textAlign)
		{
			base.DrawText(x, v1, v2, textFont, textColor, textAlign);
		}

		public void DrawText(int x, int y, string text)
		{
			var font = new System.Drawing.Font("Segoe UI", 8.25f);
			DrawText(x, y, text, font, DrawingColor, System.Drawing.ContentAlignment.BottomCenter);
		}

		private void DrawPositionMark(devDept.Geometry.Point3D current, bool drawCoords = false)
		{
			int length = 30;
			devDept.Geometry.Point3D screenPoint = WorldToScreen(current);

			if (drawCoords)
			{
				// The coordinates are drawn at the mark's screen position with two decimals.
				DrawText((int)screenPoint.X, (int)screenPoint.Y,
					current.X.ToString("f2") + ", " + current.Y.ToString("f2") + "\n");
			}

			Point2D p2;
			devDept.Geometry.Vector2D v;

			// The screen direction of one world unit along X is taken, normalized and scaled to 30
			// pixels each way. This gives a 60-pixel line whatever the zoom.
			p2 = WorldToScreen(current.X - 1, current.Y, 0);
			v = devDept.Geometry.Vector2D.Subtract(p2, screenPoint);
			v.Normalize();
			p2 = screenPoint + v * (float)length;
			Point2D p3 = screenPoint - v * (float)length;
			RenderContext.SetLineSize(2, true);
			RenderContext.DrawLine(p2, p3);

			// The same construction is repeated along world Y, with the 2-pixel line size still in
			// effect.
			p2 = WorldToScreen(current.X, current.Y - 1, 0);
			v = devDept.Geometry.Vector2D.Subtract(p2, screenPoint);
			v.Normalize();
			p2 = screenPoint + v * (float)length;
			p3 = screenPoint - v * (float)length;
			RenderContext.DrawLine(p2, p3);
		}

		#region 2D Snapping Visualization
		protected override void OnMouseMove(MouseEventArgs e)
		{
			try
			{
				// The back buffer is repainted and swapped on every move so the crosshair and
				// overlay follow the cursor, and this happens before Eyeshot's own move handling
				// runs.
				mouseLocation = devDept.Graphics.RenderContextUtility.ConvertPoint(GetMousePosition(e));
				PaintBackBuffer();
				SwapBuffers();
				base.OnMouseMove(e);
			}
			catch (Exception ex)
			{
				// Move errors are only traced, never shown to the user.
				DebugTracer.Write(DebugCategory.EntityNotFound, ex.Message);
			}
		}

		public void DrawTriangle(System.Drawing.Point onScreen)
		{
			DrawingGeometryHelper.DrawTriangle(RenderContext, onScreen, SNAP_SYMBOL_SIZE);
		}

		public void DrawSquare(System.Drawing.Point onScreen)
		{
			DrawingGeometryHelper.DrawSquare(RenderContext, onScreen, SNAP_SYMBOL_SIZE);
		}

		//Returns the vertex closest to the reference point
		private devDept.Geometry.Point3D GetClosestVertex(devDept.Geometry.Point3D[] vertices, devDept.Geometry.Point3D referencePoint)
		{
			//default to first coord
			var closest = vertices[0];

			// Ties keep the earlier vertex, because replacement needs a strictly smaller distance.
			foreach (var vert in vertices)
			{
				if (devDept.Geometry.Point3D.Distance(closest, referencePoint) > devDept.Geometry.Point3D.Distance(vert, referencePoint))
				{
					closest = vert;
				}
			}

			return closest;
		}
		#endregion

		public void EnableRakeSelection(bool enable)
		{
			IsRakeSelection = enable;
		}

		public bool IsRakeSelection = false;
		public Point mouseLocation;

		private void EntityCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{

			// Only Add, Remove and Reset change Entities; any other action only triggers a
			// repaint.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Added items are appended to the end of Entities whatever their position in
					// the source list.
					Entities.AddRange(e.NewItems.Cast<devDept.Eyeshot.Entities.Entity>());
					break;

				case NotifyCollectionChangedAction.Remove:
					foreach (devDept.Eyeshot.Entities.Entity item in e.OldItems)
					{
						Entities.Remove(item);
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					// A Reset empties Entities without re-adding the list's current contents.
					Entities.Clear();
					break;
			}

			Invalidate();
		}

	}

}
