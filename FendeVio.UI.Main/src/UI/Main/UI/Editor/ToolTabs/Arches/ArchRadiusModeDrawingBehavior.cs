/*
 * Lets the user pick an arch radius over an elevation drawing. While the stage is Incomplete, each
 * overlay redraw builds a circle from the mouse position and the arch type, intersects it with the
 * opening outline, and stores the start, mid, end, center and radius it finds. A left click keeps
 * those values, sets the stage to Complete and raises ArcSetEvent, and Escape sets the stage back
 * to Incomplete. UpdateRadius runs a typed radius through the same geometry, raises the event and
 * sets the stage to Complete. In the Complete stage the overlay redraws only the stored points.
 */
using System.Windows;
using System.Windows.Input;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Control;

using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Core.Metadata;
using FendeVio.Modules.Main.UI.Cad;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;

using ToastNotifications;
using ToastNotifications.Messages;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches;

public class ArchRadiusModeDrawingBehavior : DrawingSelectionBehavior {

	/// <summary>
	/// Mouse position, rounded in DrawOverlay; only the Center arch type measures its radius from
	/// it.
	/// </summary>
	public Point3D WorldLocation { get; set; } = new Point3D();
	/// <summary>
	/// StartPoint and EndPoint hold the leftmost and rightmost kept crossings of the radius circle
	/// with the outline, written by DrawNewRadiusLine or _updateRadius.
	/// </summary>
	public Point3D StartPoint { get; set; } = new Point3D();
	public Point3D MidPoint { get; set; } = new Point3D();
	public Point3D EndPoint { get; set; } = new Point3D();
	public Point3D CenterPoint { get; set; } = new Point3D();
	public Point3D DragStartPoint { get; set; } = new Point3D();

	#region -- Properties --

	public ArchRadiusModeDrawingBehavior(Notifier toaster, bool isMetric) {
		this.Toaster = toaster;
		this.IsMetric = isMetric;
	}

	public Notifier Toaster { get; set; }

	public bool IsMetric { get; }
	/// <summary>
	/// Set on each overlay pass by DrawRadiusCenterLine; it is not drawn itself.
	/// </summary>
	public Line CenterLine { get; set; }
	public Arc WorldArc { get; private set; }
	public double Radius { get; set; }
	/// <summary>
	/// Incomplete means the preview follows the mouse; Complete means the stored arc is shown and
	/// mouse movement no longer changes it.
	/// </summary>
	public ArchHeightModeDrawingBehavior.CurrentStage Stage { get; set; }
	public bool Closing { get; set; }

	public event EventHandler<ArcSetEventArgs> ArcSetEvent;

	public ArchType ArchType { get; internal set; }

	public bool IsEditMode { get; set; } = false;
	#endregion -- Properties --

	#region -- Methods --
	public override void OnAttached(DrawingViewportLayout activeDrawing) {
		base.OnAttached(activeDrawing);
		this.ActiveDrawing.KeyDown += OnKeyDown;

		var _elevationMetadata = ElevationMetadata;
	}//OnAttached

	public override void OnDetached() {
		this.ActiveDrawing.KeyDown -= OnKeyDown;

		base.OnDetached();
	}//OnDetached

	public override void OnMouseDown(object sender, MouseButtonEventArgs e) {
		if (this.ActiveDrawing == null)
			return;

		var _elevationMetadata = ElevationMetadata;
		if (_elevationMetadata == null)
			return;

		// Only a left click during Incomplete publishes; clicks while Complete are ignored. The
		// event carries the values stored by the last preview frame, so the arc clicked is the arc
		// last drawn.
		if (e.LeftButton == MouseButtonState.Pressed) {
			if (this.Stage == ArchHeightModeDrawingBehavior.CurrentStage.Incomplete) {
				this.Stage = ArchHeightModeDrawingBehavior.CurrentStage.Complete;
				this.ArcSetEvent?.Invoke(this, new ArcSetEventArgs(this.StartPoint, this.MidPoint, this.EndPoint, this.Radius));
			}//if
		}//if
	}//OnMouseDown

	private void OnKeyDown(object sender, KeyEventArgs e) {
		// Escape only undoes a Complete stage, after which DrawOverlay resumes the mouse-driven
		// preview.
		if (e.Key == Key.Escape && this.Stage == ArchHeightModeDrawingBehavior.CurrentStage.Complete) {
			this.Stage = ArchHeightModeDrawingBehavior.CurrentStage.Incomplete;
		}//if
	}//OnKeyDown

	public override void DrawOverlay(RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation) {
		try {
			if (this.ActiveDrawing == null)
				return;

			var _elevationMetadata = ElevationMetadata;
			if (_elevationMetadata == null)
				return;

			if (Closing)
				return;

			// Round each ordinate to ensure the number displayed is nice and tight.
			this.WorldLocation = new Point3D(
				MathEx.RoundDownToPrecision(mouseWorldLocation.X, -4),
				MathEx.RoundDownToPrecision(mouseWorldLocation.Y, -4)
			);

			#region Determine Point to be Displayed Next to Radius
			// Complete redraws the stored points; otherwise DrawNewRadiusLine recomputes them from
			// the current mouse position and overwrites them.
			if (this.Stage==ArchHeightModeDrawingBehavior.CurrentStage.Complete) {
				DrawFixedArc(renderContext);
			} else {
				DrawNewRadiusLine(renderContext);
			}//if
			#endregion Determine Point to be Displayed Next to Radius

			#region Display Real-Time Height Text
			// The rounding helps us get to a nice fraction
			var _radius = MathEx.RoundToPrecision(this.Radius, 6);
			// If the user has fraction results enabled, gives the results in fractions.
			var _radiusString = this.IsFraction
				? Fract.MakeFraction(_radius, false, 32)
				: _radius.ToString();
			// The radius label is anchored at the center when its Y is above zero, otherwise at
			// the arc midpoint.
			Point3D notTop = new Point3D(0, 0);
			if(CenterPoint.Y > 0) {
				notTop = CenterPoint;
			} else {
				notTop = MidPoint;
			}
			DrawPositionMark(CenterPoint, renderContext, 20);
			DrawTextNextToCursor($"R: {_radiusString}", fixedText: true, end: notTop, dropDistance: 60, color: SelectionColor);
			// Uses ElevationMetadata without its own check, relying on the null check above.
			DrawRadiusCenterLine(renderContext);
			#endregion Display Height Text

			if (Stage == ArchHeightModeDrawingBehavior.CurrentStage.Incomplete) {
				DrawTextInBottomRight($"Left Click To Set Radius");
			} else {
				DrawTextInBottomRight($"Esc to Unset Radius");
			}
		} catch (Exception e) {
			// Any exception from the geometry, such as First on an empty crossing list, is shown
			// as a toast instead of propagating out of DrawOverlay.
			this.Toaster.ShowError(e.Message);
		}//catch
	}//DrawOverlay

	/// <summary>
	/// Draws the stored arc: marks and Y labels at both ends plus a dashed arc built from
	/// WorldToScreen positions, so it is drawn in pixels. EndPoint is passed as the arc start and
	/// StartPoint as its end, the same orientation the preview uses.
	/// </summary>
	private void DrawFixedArc(RenderContextBase renderContext) {
        renderContext.SetLineSize(5.0f, true);
        renderContext.SetColorWireframe(color: SelectionColor);
        DrawPositionMark(StartPoint, renderContext, 20);
        DrawWorldYNextToCursor(StartPoint, isFraction: IsFraction, isMetric: IsMetric, textColor: SelectionColor);

        DrawPositionMark(EndPoint, renderContext, 20);
        DrawWorldYNextToCursor(EndPoint, isFraction: IsFraction, isMetric: IsMetric, textColor: SelectionColor);
        
        var _inspectionArc = new Arc(
			Plane.XY,
			this.ActiveDrawing.WorldToScreen(CenterPoint),
			this.ActiveDrawing.WorldToScreen(EndPoint),
			this.ActiveDrawing.WorldToScreen(StartPoint)
		);
		// Regen fills Vertices, which DrawLineStrip then draws.
		_inspectionArc.Regen(0.01);
		renderContext.SetLineStipple(1, 0x0007, ActiveDrawing.ActiveViewport.Camera);
		renderContext.EnableLineStipple(true);
		renderContext.SetColorWireframe(SelectionColor);
		renderContext.DrawLineStrip(_inspectionArc.Vertices);
		renderContext.EnableLineStipple(false);
	}//DrawFixedArc

	/// <summary>
	/// Computes the preview arc for the current mouse position, stores StartPoint, EndPoint,
	/// Radius, CenterPoint and MidPoint, then draws it. _updateRadius repeats this geometry with a
	/// typed radius and no drawing, so the two must stay in step for clicked and typed radii to
	/// agree.
	/// </summary>
	private void DrawNewRadiusLine(RenderContextBase renderContext) {
		var _elevationMetadata = ElevationMetadata;
		if (_elevationMetadata == null)
			return;

		if (this.ActiveDrawing == null)
			return;

        renderContext.SetLineSize(5.0f, true);
        renderContext.SetColorWireframe(color: SelectionColor);

        Point3D topCorner = new Point3D(0, 0);
		Vector3D normal = new Vector3D();
		LinearPath whichTool = null;
		// Per arch type, topCorner is the point the center is offset from, normal gives the offset
		// direction, and whichTool is the outline that the circle is intersected with. Center
		// offsets straight down from the top middle and uses the closed rectangle.
		// RightCornerRadius starts at the top-left corner and offsets down-right, using the left
		// side and top. LeftCornerRadius starts at the top-right corner and offsets down-left,
		// using the top and right side. Any other type keeps the origin, a zero vector and a null
		// outline.
		switch(this.ArchType) { 
			case ArchType.Center:
				topCorner = new Point3D(_elevationMetadata.ActualRoughOpeningWidth / 2, _elevationMetadata.ActualRoughOpeningHeight);
				normal = new Vector3D(0, -1);
				whichTool = new LinearPath(new[] {
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, 0),
																 new Point3D(0, 0),
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
															});
				break;
			case ArchType.RightCornerRadius:
				topCorner = new Point3D(0, _elevationMetadata.RoughOpeningHeight);
				normal = new Vector3D(1, -1);
				whichTool = new LinearPath(new[] {
																 new Point3D(0, 0),
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight)
															});
				break;
			case ArchType.LeftCornerRadius:
				topCorner = new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.RoughOpeningHeight);
				normal = new Vector3D(-1, -1);
				whichTool = new LinearPath(new[] {
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, 0)
															});
				break;
			default:
				break;
		}
		
		#region Check if World X is within acceptable range.
		// For Center the estimate is the mouse's distance to the top middle, held at no less than
		// half the width: with width 36, a mouse 10 units away gives 18. Corner types ignore the
		// mouse and force the estimate to min(width, height), which is 36 for a 36 by 60 opening.
		var _xRadiusEst = WorldLocation.DistanceTo(topCorner);
		var _minRadius = this.ArchType==ArchType.Center ? _elevationMetadata.ActualRoughOpeningWidth / 2.0 : 2.0;
		var _maxRadius = this.ArchType==ArchType.Center? double.MaxValue : Math.Min(_elevationMetadata.ActualRoughOpeningWidth,_elevationMetadata.ActualRoughOpeningHeight);
		if(this.ArchType!=ArchType.Center)
			_xRadiusEst = _maxRadius;
		if (_xRadiusEst < _minRadius)
			_xRadiusEst = _minRadius;
		if (_xRadiusEst > _maxRadius)
			_xRadiusEst = _maxRadius;

		// Corner types then use the diagonal of that square, 36·√2 ≈ 50.91, as the offset length
		// along their diagonal normal.
		if (this.ArchType != ArchType.Center)
			_xRadiusEst = Math.Sqrt(Math.Pow(_xRadiusEst, 2) + Math.Pow(_xRadiusEst,2)); //distance of linear path objects
		#endregion Check if World X is within acceptable range.

		//create the new point on the final entity using the WorldLocation (over the existingX)
		Point3D _newStart = (Point3D)topCorner.Clone();
		GeneratorHelpers.TransformPointOnAngleAxis(angle: normal.Angle, lengthToTransform: _xRadiusEst, pointToTransform: _newStart);

		// Calculate center of new radius.
		var _center = _newStart;
		// _endPoint sits straight above the center at the rough-opening height, so the radius is
		// the vertical distance from the center up to that height.
		var _endPoint = new Point3D(_newStart.X, _elevationMetadata.RoughOpeningHeight);

		// Find the new radius from the new center to the test point.
		var _radius = _center.DistanceTo(_endPoint);
		var _inspectionArc = new Circle(Plane.XY, _center, _radius);
		// The elevation region's own path is used only when the arch type matched no case.
		var _line = whichTool == null ? _elevationMetadata.ElevationRegion?.GetLinearPath() : whichTool;

		// Check if the Radius intersects the elevation.
		var _intersectionPoints = _inspectionArc.IntersectWith(curve: _line);
		// With fewer than two crossings the method returns, and the values stored by the previous
		// frame stay unchanged.
		if (!_intersectionPoints.Any() || _intersectionPoints.Count() < 2)
			return;

		// Isolate the intersection points occurring above the elevation.
		var _crossings = new List<Point3D>();
		// With direction (1,0), DetermineSide reduces to the sign of the point's Y minus the
		// center's Y, so only crossings at or above the center's height are kept. A crossing
		// within a sixteenth of the center yields null and is dropped.
		foreach (var _point in _intersectionPoints) {
			var _side = DetermineSide(
				originalPoint: _center,
				directionVector: new Vector3D(1, 0),
				newPoint: _point);

			if (_side == Side.Right)
				_crossings.Add(_point);
		}//foreach
		// Sorted by X, the first and last are the leftmost and rightmost kept crossings. If the
		// list is empty, First throws and DrawOverlay catches it.
		_crossings = _crossings.OrderBy(p => p.X).ToList();
		var _start = _crossings.First();
		var _end = _crossings.Last();

		// Make the arc.
		var _newArc = new Arc(plane: Plane.XY, center: _center, endPoint: _start, startPoint: _end);
		this.StartPoint = _start;
		this.EndPoint = _end;
		this.Radius = _radius;
		this.CenterPoint = _center;
		this.MidPoint = _newArc.MidPoint;

        DrawPositionMark(_start, renderContext, 20);
        DrawWorldYNextToCursor(_start, isFraction: IsFraction, isMetric: IsMetric, textColor: SelectionColor);

        DrawPositionMark(_end, renderContext, 20);
        DrawWorldYNextToCursor(_end, isFraction: IsFraction, isMetric: IsMetric, textColor: SelectionColor);

        // Draw new radius.
        var _pixelRadius = this.ActiveDrawing.WorldToScreen(_center).DistanceTo(this.ActiveDrawing.WorldToScreen(_endPoint));
		var _pixelCircle = new Circle(Plane.XY, this.ActiveDrawing.WorldToScreen(_center), _pixelRadius);
		_pixelCircle.Regen(0.01);
		var _pixelArc = new Arc(Plane.XY, this.ActiveDrawing.WorldToScreen(_center), this.ActiveDrawing.WorldToScreen(_end), this.ActiveDrawing.WorldToScreen(_start));
		_pixelArc.Regen(0.01);

		// Draw entities.
		renderContext.SetLineSize(3.0f, true);
		renderContext.SetColorWireframe(color: EraseColor);
		renderContext.SetLineStipple(1, 0x0007, ActiveDrawing.ActiveViewport.Camera);
		renderContext.EnableLineStipple(true);
		renderContext.DrawLineStrip(lineStrip: _pixelCircle.Vertices);
		renderContext.EnableLineStipple(false);
		renderContext.SetColorWireframe(color: SelectionColor);
		renderContext.DrawLineStrip(lineStrip: _pixelArc.Vertices);
	}//DrawNewRadiusLine

	/// <summary>
	/// Classifies newPoint against the line through originalPoint along directionVector using the
	/// 2D cross product. With direction (1,0) and origin (0,0), the point (3,2) gives 1·2 − 0·3 =
	/// 2, which is Right, and (3,−2) gives −2, which is Left. A result near zero, meaning a point
	/// on the line, counts as Right. Returns null when the two points lie within a sixteenth of
	/// each other in both X and Y.
	/// </summary>
	public static Side? DetermineSide(Point3D originalPoint, Vector3D directionVector, Point3D newPoint) {
		// If the user attempts to trace through the origin or to the origin, exit the method.
		if (MathEx.AreWithinASixteenth(originalPoint.X, newPoint.X) && MathEx.AreWithinASixteenth(originalPoint.Y, newPoint.Y))
			return null;

		//Make a vector from the original point to the new point
		var _newVector = new Vector3D(newPoint.X - originalPoint.X, newPoint.Y - originalPoint.Y);

		//Compute the signed area of the parallelogram
		var _result = (directionVector.X * _newVector.Y) - (directionVector.Y * _newVector.X);

		if (MathEx.AreApproximatelySame(_result, 0))
			return Side.Right;
		return _result < 0 ? Side.Left : Side.Right;
	}//DetermineSide

	/// <summary>
	/// Draws a dotted line from the midpoint of the StartPoint–EndPoint chord, 6000 units along the
	/// perpendicular (dy, −dx); for a chord running left to right, that perpendicular points down.
	/// CenterLine starts where this line crosses the horizontal at RoughOpeningHeight, or at the
	/// chord midpoint if they don't cross.
	/// </summary>
	private void DrawRadiusCenterLine(RenderContextBase renderContext) {
		Line _line = new Line(StartPoint, EndPoint);
		double _lineHalfLength = _line.Length() / 2.0;

		// Determine perpendicular vectors.
		var _perpVector = (Vector2D)(new Vector3D(_line.Direction.Y, -_line.Direction.X));
		var _start = (Point3D)_line.MidPoint.Clone();
		GeneratorHelpers.TransformPointOnAngleAxis((_perpVector).Angle, _lineHalfLength, _start);
		var _end = (Point3D)_line.MidPoint.Clone();
		GeneratorHelpers.TransformPointOnAngleAxis((_perpVector).Angle, 6000, _end);

		var _topLine = new LinearPath(new[] { new Point3D(0, ElevationMetadata.RoughOpeningHeight), 
											  new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.RoughOpeningHeight) });
		var _newArcRadius = new Line(_line.MidPoint, _end);
		var _possibleCenter = _topLine.IntersectWith(_newArcRadius);
		if (_possibleCenter.Any()) {
			CenterLine = new Line(_possibleCenter.First(), _end);
		} else {
			CenterLine = new Line(_line.MidPoint, _end);
		}//if
		var _inspectionLine = new Line(this.ActiveDrawing.WorldToScreen(_line.MidPoint), this.ActiveDrawing.WorldToScreen(_end));
		_inspectionLine.Regen(0.01);

		// Draw it on the viewport
		renderContext.SetLineSize(1.0f, true);
		renderContext.SetColorWireframe(color: SelectionColor);
		renderContext.SetLineStipple(1, 0x000F, ActiveDrawing.ActiveViewport.Camera);
		renderContext.EnableLineStipple(true);
		renderContext.DrawLineStrip(lineStrip: _inspectionLine.Vertices);
		renderContext.EnableLineStipple(false);
	}//DrawRadiusCenterLine

	/// <summary>
	/// Entry point for a typed radius. _updateRadius stores the new geometry, the event publishes
	/// it, and Invalidate requests a redraw. Setting Complete makes DrawOverlay show the stored arc
	/// instead of recomputing it from the mouse. If _updateRadius returns early or fails, the event
	/// carries the values already stored.
	/// </summary>
	public void UpdateRadius(double radius) {
		var _elevationMetadata = ElevationMetadata;
		if (_elevationMetadata == null)
			return;
		var _xRadiusEst = _elevationMetadata.ActualRoughOpeningWidth / 2.0;

		_updateRadius(customRadius: radius);
		this.ArcSetEvent?.Invoke(this, new ArcSetEventArgs(this.StartPoint, this.MidPoint, this.EndPoint, this.Radius));

		this.ActiveDrawing?.Invalidate();
		if (Stage == ArchHeightModeDrawingBehavior.CurrentStage.Incomplete) {
			Stage = ArchHeightModeDrawingBehavior.CurrentStage.Complete;
		}
	}//UpdateRadius

	/// <summary>
	/// Same geometry as DrawNewRadiusLine, with customRadius in place of the mouse distance, a
	/// Toaster warning whenever the value is clamped, and no drawing. For corner types customRadius
	/// is replaced by the maximum, so the typed value has no effect.
	/// </summary>
	private void _updateRadius(double customRadius) {
		try {
			var _elevationMetadata = ElevationMetadata;
			if (_elevationMetadata == null)
				return;
			if (this.ActiveDrawing == null)
				return;

			Point3D topCorner = new Point3D(0, 0);
			Vector3D normal = new Vector3D();
			LinearPath whichTool = null;
			switch (this.ArchType) {
				case ArchType.Center:
					topCorner = new Point3D(_elevationMetadata.ActualRoughOpeningWidth / 2, _elevationMetadata.ActualRoughOpeningHeight);
					normal = new Vector3D(0, -1);
					whichTool = new LinearPath(new[] {
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, 0),
																 new Point3D(0, 0),
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
															});
					break;
				case ArchType.RightCornerRadius:
					topCorner = new Point3D(0, _elevationMetadata.RoughOpeningHeight);
					normal = new Vector3D(1, -1);
					whichTool = new LinearPath(new[] {
																 new Point3D(0, 0),
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight)
															});
					break;
				case ArchType.LeftCornerRadius:
					topCorner = new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.RoughOpeningHeight);
					normal = new Vector3D(-1, -1);
					whichTool = new LinearPath(new[] {
																 new Point3D(0, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight),
																 new Point3D(_elevationMetadata.ActualRoughOpeningWidth, 0)
															});
					break;
				default:
					break;
			}

			#region Check if World X is within acceptable range.
			var _xRadiusEst = customRadius;
			var _minRadius = this.ArchType == ArchType.Center ? _elevationMetadata.ActualRoughOpeningWidth / 2.0 : 2.0;
			var _maxRadius = this.ArchType == ArchType.Center ? double.MaxValue : Math.Min(_elevationMetadata.ActualRoughOpeningWidth, _elevationMetadata.ActualRoughOpeningHeight);
			if (this.ArchType != ArchType.Center)
				_xRadiusEst = _maxRadius;
			// With Center and width 36, a typed 12 triggers a warning that 18 is the smallest
			// allowed radius, and 18 is used.
			if (_xRadiusEst < _minRadius) {
				Toaster.ShowWarning($"{_minRadius} is the smallest allowed radius.");
				_xRadiusEst = _minRadius;
			}
			if (_xRadiusEst > _maxRadius) {
				Toaster.ShowWarning($"{_maxRadius} is the largest allowed radius.");
				_xRadiusEst = _maxRadius;
			}
			if (this.ArchType != ArchType.Center)
				_xRadiusEst = Math.Sqrt(Math.Pow(_xRadiusEst, 2) + Math.Pow(_xRadiusEst, 2)); //distance of linear path objects
			#endregion Check if World X is within acceptable range.

			//create the new point on the final entity using the WorldLocation (over the existingX)
			Point3D _newStart = (Point3D)topCorner.Clone();
			GeneratorHelpers.TransformPointOnAngleAxis(angle: normal.Angle, lengthToTransform: _xRadiusEst, pointToTransform: _newStart);

			// Calculate center of new radius.
			var _center = _newStart;
			var _endPoint = new Point3D(_newStart.X, _elevationMetadata.RoughOpeningHeight);

			// Find the new radius from the new center to the test point.
			var _radius = _center.DistanceTo(_endPoint);
			var _inspectionArc = new Circle(Plane.XY, _center, _radius);
			var _line = whichTool == null ? _elevationMetadata.ElevationRegion?.GetLinearPath() : whichTool;

			// Check if the Radius intersects the elevation.
			var _intersectionPoints = _inspectionArc.IntersectWith(curve: _line);
			if (!_intersectionPoints.Any() || _intersectionPoints.Count() < 2)
				return;

			// Isolate the intersection points occurring above the elevation.
			var _crossings = new List<Point3D>();
			foreach (var _point in _intersectionPoints) {
				var _side = DetermineSide(
					originalPoint: _center,
					directionVector: new Vector3D(1, 0),
					newPoint: _point);

				if (_side == Side.Right)
					_crossings.Add(_point);
			}//foreach
			_crossings = _crossings.OrderBy(p => p.X).ToList();
			var _start = _crossings.First();
			var _end = _crossings.Last();

			// Make the arc.
			var _newArc = new Arc(plane: Plane.XY, center: _center, endPoint: _start, startPoint: _end);
			this.StartPoint = _start;
			this.EndPoint = _end;
			this.Radius = _radius;
			this.CenterPoint = _center;
			this.MidPoint = _newArc.MidPoint;
		} catch (Exception ex) {
			// The error is shown and not rethrown, so UpdateRadius still raises its event
			// afterward.
			this.Toaster?.ShowError($"There was an issue updating the radius, please try again.\r\n{ex.Message}");
		}
	}//_updateRadius

	/// <summary>
	/// Selection plays no part in this mode: highlighting does nothing beyond the metadata check,
	/// and the selection handlers below are empty.
	/// </summary>
	public override void HighlightSelectableEntities() {
		var _elevationMetadata = ElevationMetadata;
		if (_elevationMetadata == null)
			return;
	}//HighlightSelectableEntities

	protected override void OnEntityDeselected(Entity entity) {
	}//OnEntityDeselected

    protected override void OnEntitySelected(Entity entity) {
	}//OnEntitySelected

	#endregion -- Methods --
}//ArchRadiusModeDrawingBehavior
