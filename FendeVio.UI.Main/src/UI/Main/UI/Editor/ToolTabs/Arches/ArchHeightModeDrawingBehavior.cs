/*
 * Lets the user define an arch in an elevation's rough opening as a circular arc, and reports it
 * through ArcSetEvent. While Stage is Incomplete, each overlay redraw fits an arc and overwrites
 * StartPoint, EndPoint, MidPoint, CenterPoint and Radius: for Center the arc follows the cursor,
 * and for the corner types it uses a fixed size. A left click freezes those values as Complete and
 * raises the event, and Escape returns to tracking. UpdateYHeight fits the same kind of arc from a
 * typed height instead of the cursor, and CorrectEndPointsIfArcIntersectsSideWallAtMultiplePoints
 * lifts the ends to the highest side-wall crossing. All geometry is in the ElevationMetadata
 * opening, with x from 0 to its width and y from 0 to its height.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToastNotifications;
using ToastNotifications.Messages;
using FendeVio.Core.Metadata;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Util;
using FendeVio.Models;
using FendeVio.Models.Commands;
using FendeVio.Modules.Main.UI.Cad;
using Graphics = devDept.Graphics;

namespace FendeVio.UI.Main.UI.Editor.ToolTabs.Arches
{

	/// <summary>
	/// Stage is the one switch between tracking and frozen drawing, and the point properties serve
	/// both as the drawn state and as the payload of ArcSetEvent.
	/// </summary>
	public class ArchHeightModeDrawingBehavior : DrawingSelectionBehavior
	{
		#region Properties
		private bool isEditMode;

		public Point3D WorldLocation { get; set; } = new Point3D();
		public Point3D StartPoint { get; set; } = new Point3D();
		public Point3D MidPoint { get; set; } = new Point3D();
		public Point3D EndPoint { get; set; } = new Point3D();
		public Point3D CenterPoint { get; set; } = new Point3D();
		public Notifier Toaster { get; set; }
		public bool IsMetric { get; }
		public Line CenterLine { get; set; }
		public Arc WorldArc { get; private set; }
		public Circle TestArc { get; set; }

		public double Radius { get; set; }

		public enum CurrentStage
		{
			Incomplete,
			Complete
		}

		public CurrentStage Stage { get; set; }

		public bool Closing { get; set; }

		public ArchType ArchType { get; internal set; }

		/// <summary>
		/// Turning edit mode on opens the behavior with the arc frozen, so DrawFixedArc shows the
		/// existing points instead of refitting them to the cursor; turning it off resumes
		/// tracking.
		/// </summary>
		public bool IsEditMode 
		{
			get => isEditMode;
			set
			{
                isEditMode = value;
				if (isEditMode)
				{
					Stage = CurrentStage.Complete;
				}
				else 
				{ 
					Stage = CurrentStage.Incomplete; 
				}
			}
		}


        #region Events
        public event EventHandler<ArcSetEventArgs> ArcSetEvent;
        #endregion //Events

        #endregion //Properties

        #region Constructor
        /// <summary>
        /// The points start at the origin and Radius at zero until OnAttached, a drawing pass or
        /// UpdateYHeight fills them.
        /// </summary>
        public ArchHeightModeDrawingBehavior(Notifier toaster, bool isMetric, ElevationMetadata elevationMetadata)
		{
			Toaster = toaster;
			IsMetric = isMetric;
			StartPoint = new Point3D(0, 0);
			EndPoint = new Point3D(0, 0);
			Radius = 0;
			MidPoint = new Point3D(0, 0);
        }
        #endregion //Constructor

        #region Overrides

        //Methods
        public override void OnAttached(DrawingViewportLayout activeDrawing)
		{
			base.OnAttached(activeDrawing);

			ActiveDrawing.KeyDown += OnKeyDown;
			if (ElevationMetadata != null)
			{
				// The default is the largest semicircle that fits the opening. For a 40 by 60
				// opening the radius is 20, the ends sit at (0, 40) and (40, 40), and the top of
				// the arc sits at (20, 60), touching the head.
				double radius = Math.Min(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight) / 2;
				StartPoint = new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight - radius);
				EndPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth, StartPoint.Y);
				Radius = radius;
				MidPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth / 2, ElevationMetadata.ActualRoughOpeningHeight);
			}
		}


		public override void OnDetached()
		{
			// Unhooks the handler added in OnAttached, so Escape no longer changes Stage once the
			// behavior is removed.
			ActiveDrawing.KeyDown -= OnKeyDown;

			base.OnDetached();
		}

        public void CorrectEndPointsIfArcIntersectsSideWallAtMultiplePoints()
		{
			Line leftLine = new Line(new Point3D(0, 0), new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight));
			bool hit = false;
			// This is a three-point arc through the current ends and top. Both corrected ends
			// found below lie on this same circle, so WorldArc.Radius still fits them.
			WorldArc = new Arc(Plane.XY, EndPoint, MidPoint, StartPoint, false);
			Point3D[] leftLineResult = leftLine.IntersectWith(WorldArc);
			// A wall crossed at two points means the arc passes back out through that wall, so the
			// higher crossing is kept as the end.
			if(leftLineResult.Count() > 1)
			{
				StartPoint = leftLineResult.ToList().OrderByDescending(p => p.Y).First();
				hit = true;
            }
			Line rightLine = new Line(new Point3D(ElevationMetadata.ActualRoughOpeningWidth, 0), new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight));
			Point3D[] rightLineResult = rightLine.IntersectWith(WorldArc);
			if (rightLineResult.Count() > 1)
			{
				EndPoint = rightLineResult.ToList().OrderByDescending(p => p.Y).First();
                hit = true;
            }
			// Keeps Radius in step with the circle that actually passes through the three points.
			if(Radius != WorldArc.Radius)
			{
				Radius = WorldArc.Radius;
			}
			if(hit)
			{
				Toaster.ShowWarning("The selected height has multiple intersection points with the elevation outline. The top most valid point was selected.");
            }
			// Listeners are notified even when neither end moved.
			ArcSetEvent?.Invoke(this, new ArcSetEventArgs(StartPoint, MidPoint, EndPoint, Radius));
            ActiveDrawing?.Invalidate();
        }

        public override void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (ActiveDrawing == null)
				return;

			if (ElevationMetadata == null)
				return;

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// Only the first click while tracking counts. It reports the values that the last
				// DrawNewRadiusLine pass stored, which are the ones the user saw.
				if (Stage == CurrentStage.Incomplete)
				{
					Stage = CurrentStage.Complete;
					ArcSetEvent?.Invoke(this, new ArcSetEventArgs(StartPoint, MidPoint, EndPoint, Radius));
                }
            }
		}
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				// Unfreezes the arc so the next overlay pass refits it to the cursor. It does
				// nothing while already tracking.
				if (Stage == CurrentStage.Complete)
				{
					Stage = CurrentStage.Incomplete;
				}
			}
		}

		public override void DrawOverlay(Graphics.RenderContextBase renderContext, System.Drawing.Point mouseScreenLocation, Point3D mouseWorldLocation)
		{
			try
			{


				if (ActiveDrawing == null)
					return;

				if (ElevationMetadata == null)
					return;

				if (Closing)
					return;

				// The cursor is snapped through MathEx first, so DrawNewRadiusLine measures from
				// the snapped point and not from the raw mouse position.
				WorldLocation = new Point3D(
				MathEx.RoundDownToPrecision(mouseWorldLocation.X, -4),
				MathEx.RoundDownToPrecision(mouseWorldLocation.Y, -4));

				if (Stage == CurrentStage.Complete)
				{
					DrawFixedArc(renderContext);
				}
				else
				{
					// While tracking, this call also recomputes and stores the arc state on every
					// frame, besides drawing it.
					DrawNewRadiusLine(renderContext);
				}


				// Rounding to six places affects only the label; Radius keeps full precision.
				double normalRadius = MathEx.RoundToPrecision(Radius, 6);
				string showRadius = IsFraction ? Fract.MakeFraction(normalRadius) : normalRadius.ToString();

				// Dimension text
				Point3D textPoint = CenterPoint;
				// When the center is on or below y = 0, including the default origin before any
				// fit has run, the label goes at the arc top instead.
				if (CenterPoint.Y <= 0)
				{
					textPoint = MidPoint;
				}
				DrawPositionMark(CenterPoint, renderContext);
				DrawTextNextToCursor("R: " + showRadius, true, textPoint, color: SelectionColor);

				DrawRadiusCenterLine(renderContext);

				if (Stage == CurrentStage.Incomplete)
				{
					DrawTextInBottomRight("Left Click To Set Radius");
				}
				else
				{
					DrawTextInBottomRight("Esc to Unset Radius");
				}

			}
			catch (Exception ex)
			{

			}
		}

		private void DrawFixedArc(Graphics.RenderContextBase renderContext)
		{
			renderContext.SetLineSize(5, true);
			renderContext.SetColorWireframe(SelectionColor);

			DrawPositionMark(StartPoint, renderContext);
			DrawWorldYNextToCursor(StartPoint, IsFraction, IsMetric, SelectionColor);

			DrawPositionMark(EndPoint, renderContext);
			DrawWorldYNextToCursor(EndPoint, IsFraction, IsMetric, SelectionColor);

			// Built in screen space from CenterPoint, starting at EndPoint and ending at
			// StartPoint. This is the same argument order as buildArc in DrawNewRadiusLine, so the
			// frozen arc covers the same span that was fitted.
			var arc = new Arc(Plane.XY,
					ActiveDrawing.WorldToScreen(CenterPoint),
					ActiveDrawing.WorldToScreen(EndPoint),
					ActiveDrawing.WorldToScreen(StartPoint));

			// Regen tessellates the curve into Vertices for DrawLineStrip. The points are in
			// screen space, so the tolerance is in screen units too.
			arc.Regen(.01);
			renderContext.SetLineStipple(1, 0x0007, ActiveDrawing.ActiveViewport.Camera);
			renderContext.EnableLineStipple(true);
			renderContext.SetColorWireframe(SelectionColor);
			renderContext.DrawLineStrip(arc.Vertices);

			// Stipple is switched off again so that later overlay lines draw solid.
			renderContext.EnableLineStipple(false);
		}
		

		private void DrawNewRadiusLine(Graphics.RenderContextBase renderContext)
		{
			if (ElevationMetadata == null)
				return;

			if (ActiveDrawing == null)
				return;

			renderContext.SetLineSize(5, true);
			renderContext.SetColorWireframe(SelectionColor);

			Point3D centerPoint = new Point3D();
			Vector3D lineDirection = new Vector3D();
			LinearPath sideWall = null;
			// Each arch type fixes where the circle center starts and which way it slides. Center
			// starts at the middle of the head and moves straight down; RightCornerRadius starts
			// at the top-left corner and moves down-right at 45°; LeftCornerRadius starts at the
			// top-right corner and moves down-left. sideWall holds only the edges the arc may end
			// on.
			if (ArchType == ArchType.Center)
			{
				centerPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth / 2, ElevationMetadata.ActualRoughOpeningHeight);
				lineDirection = new Vector3D(0, -1);
				sideWall = new LinearPath(new Point3D[] { new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight), 
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight), 
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, 0),
					new Point3D(0, 0), 
					new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight)});

            }
			else if (ArchType == ArchType.RightCornerRadius)
			{
				centerPoint = new Point3D(0, ElevationMetadata.RoughOpeningHeight);
				lineDirection = new Vector3D(1, -1);
				sideWall = new LinearPath(new Point3D[] { new Point3D(0, 0), 
					new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight), 
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight) });

            }
			else if (ArchType == ArchType.LeftCornerRadius)
			{
				centerPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.RoughOpeningHeight);
				lineDirection = new Vector3D(-1, -1);
				sideWall = new LinearPath(new Point3D[] { new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight), 
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, 0) });

            }

            // For Center the radius follows the cursor's distance from the head midpoint; the
            // corner types replace this value below.
            Double distance = WorldLocation.DistanceTo(centerPoint);
			// If the limit is small enough, it will just use the half way mark, due to concave width
			Double lowerRadiusLimit = (ArchType == ArchType.Center) ? ElevationMetadata.ActualRoughOpeningWidth / 2 : 2;
			// Center has no upper bound. Corner radii are capped at the opening's shorter side,
			// and the corner types also use that cap as the value itself, so their radius is
			// always min(width, height).
			Double ceilingRadiusLimit = (ArchType == ArchType.Center) ? double.MaxValue : Math.Min(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight);
			if (ArchType != ArchType.Center)
			{
				distance = ceilingRadiusLimit;
            }
			if (distance < lowerRadiusLimit)
			{
				distance = lowerRadiusLimit;
			}
			if (distance > ceilingRadiusLimit)
			{
				distance = ceilingRadiusLimit;
			}
			if (ArchType != ArchType.Center)
			{
				// Corner centers move along a 45° diagonal, so the slide length must be d·√2 to
				// land d across and d down from the corner. With d = 30 the center ends 30 from
				// the side wall and 30 below the head, and the circle touches both.
				distance = Math.Sqrt(Math.Pow(distance, 2) + Math.Pow(distance, 2));
            }

            // The clone leaves centerPoint unchanged while rayPoint becomes the circle center,
            // distance along lineDirection.
            var rayPoint = (Point3D)centerPoint.Clone();
			GeneratorHelpers.TransformPointOnAngleAxis(((Vector2D)lineDirection).Angle, distance, rayPoint);

			var ceilingPoint = new Point3D(rayPoint.X, ElevationMetadata.RoughOpeningHeight);
			// The radius is the vertical gap from the center to the head line at
			// RoughOpeningHeight, so the top of the circle always touches that line. For Center
			// with the cursor 30 away, the center sits 30 below the head midpoint and the radius
			// is 30 when the two heights agree.
			var rectHeight = rayPoint.DistanceTo(ceilingPoint);

            // Draw the arc
            Circle arcCircle = new Circle(Plane.XY, rayPoint, rectHeight);
			// If the arch type matches none of the cases, sideWall stays null and the elevation
			// outline is intersected instead.
			LinearPath arcPath = sideWall != null ? sideWall : ElevationMetadata.ElevationRegion?.GetLinearPath();
			Point3D[] intersectPoints = arcCircle.IntersectWith(arcPath);


			// With fewer than two crossings no arc can be formed on this frame, and the previously
			// stored points stay as they were.
			if (!intersectPoints.Any() || intersectPoints.Count() < 2)
				return;

			List<Point3D> validPoints = new();
			// Only crossings that DetermineSide places on Side.Right of a horizontal line through
			// the center are kept as arc ends.
			foreach (Point3D intersectPoint in intersectPoints)
			{
				var side = ArchRadiusModeDrawingBehavior.DetermineSide(rayPoint, new Vector3D(1, 0), intersectPoint);

				switch (side)
				{
					case Side.Right:
						validPoints.Add(intersectPoint);
						break;
					case Side.Left:
						break;
				}
			}
			// Sorting by X makes the leftmost crossing the start and the rightmost the end,
			// whatever order IntersectWith returned them in.
			validPoints = validPoints.OrderBy(p => p.X).ToList();
			var leftPoint = validPoints.First();
			var rightPoint = validPoints.Last();
			// Uses the same center, end, start order as DrawFixedArc. The midpoint of this arc is
			// the MidPoint sent with the event.
			var buildArc = new Arc(Plane.XY, rayPoint, rightPoint, leftPoint);
			StartPoint = leftPoint;
			EndPoint = rightPoint;
			Radius = rectHeight;
			CenterPoint = rayPoint;
			MidPoint = buildArc.MidPoint;


			DrawPositionMark(leftPoint, renderContext);
			DrawWorldYNextToCursor(leftPoint, IsFraction, IsMetric, SelectionColor);

			DrawPositionMark(rightPoint, renderContext);
			DrawWorldYNextToCursor(rightPoint, IsFraction, IsMetric, SelectionColor);

			// The whole circle is drawn dashed in EraseColor as a guide. Its radius is measured in
			// screen space so it matches the current zoom.
			var screenRadius = ActiveDrawing.WorldToScreen(rayPoint).DistanceTo(ActiveDrawing.WorldToScreen(ceilingPoint));
			Circle arc = new Circle(Plane.XY, ActiveDrawing.WorldToScreen(rayPoint), screenRadius);
			arc.Regen(.01);
			Arc fixedArc = new Arc(Plane.XY,
					ActiveDrawing.WorldToScreen(rayPoint),
					ActiveDrawing.WorldToScreen(rightPoint),
					ActiveDrawing.WorldToScreen(leftPoint));
			fixedArc.Regen(.01);
			renderContext.SetLineSize(3, true);
			renderContext.SetColorWireframe(EraseColor);
			renderContext.SetLineStipple(1, 0x0007, ActiveDrawing.ActiveViewport.Camera);
			renderContext.EnableLineStipple(true);
			renderContext.DrawLineStrip(arc.Vertices);

			renderContext.EnableLineStipple(false);
			renderContext.SetColorWireframe(SelectionColor);
			// The chosen arc is drawn solid over the dashed guide.
			renderContext.DrawLineStrip(fixedArc.Vertices);
		}

		private void DrawRadiusCenterLine(Graphics.RenderContextBase renderContext)
		{
			// This is the chord between the two ends. Its perpendicular bisector passes through
			// the arc center.
			Line radiusLine = new Line(StartPoint, EndPoint);
			var radius = radiusLine.Length() / 2;

			// (dir.Y, -dir.X) turns the chord direction a quarter turn clockwise; for a
			// left-to-right chord it points straight down.
			var angle = ((Vector2D)new Vector3D(((Vector2D)radiusLine.Direction).Y, -((Vector2D)radiusLine.Direction).X)).Angle;
			var radiusMidPoint = (Point3D)radiusLine.MidPoint.Clone();
			GeneratorHelpers.TransformPointOnAngleAxis(angle, radius, radiusMidPoint);

			var farPoint = (Point3D)radiusLine.MidPoint.Clone();
			// farPoint lies 6000 units along the bisector and is the far end of the guide line.
			GeneratorHelpers.TransformPointOnAngleAxis(angle, 6000, farPoint);

            var buildPlateLine = new LinearPath(new Point3D[]
				{ new Point3D(0, ElevationMetadata.RoughOpeningHeight),
			new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.RoughOpeningHeight) });
			Line centerLine = new Line(radiusLine.MidPoint, farPoint);
            Point3D[] midPointsIntersectBuildSurface = buildPlateLine.IntersectWith(centerLine);
			// CenterLine starts where the bisector meets the head segment at RoughOpeningHeight,
			// if it meets it, and otherwise at the chord midpoint. This only changes the stored
			// CenterLine; the screen line below always starts at the chord midpoint.
			if (midPointsIntersectBuildSurface.Any())
			{
				CenterLine = new Line(midPointsIntersectBuildSurface.First(), farPoint);
			}
			else
			{
				CenterLine = new Line(radiusLine.MidPoint, farPoint);
			}

            var screenLine = new Line(ActiveDrawing.WorldToScreen(radiusLine.MidPoint), ActiveDrawing.WorldToScreen(farPoint));
			screenLine.Regen(.01);
			renderContext.SetLineSize(1, true);
			renderContext.SetColorWireframe(SelectionColor);
            renderContext.SetLineStipple(1, 0x000F, ActiveDrawing.ActiveViewport.Camera);
			renderContext.EnableLineStipple(true);
			renderContext.DrawLineStrip(screenLine.Vertices);

            renderContext.EnableLineStipple(false);
        }

        public override void HighlightSelectableEntities()
		{
			if (ElevationMetadata == null)
				return;
        }

		protected override void OnEntityDeselected(Entity entity)
		{
		}

		protected override void OnEntitySelected(Entity entity)
		{
		}


        #endregion //Overrides

        #region Internal Methods
		/// <summary>
		/// Fits an arc whose ends sit at the given height on the current StartPoint.X and
		/// EndPoint.X, then freezes it as Complete and raises ArcSetEvent. Input out of range is
		/// clamped with a warning, and any exception is shown as an error toast.
		/// </summary>
		internal void UpdateYHeight(double yHeight)
		{
			try
			{
				if (ElevationMetadata == null)
					return;

				if (ActiveDrawing == null)
					return;



				Point3D centerPoint = new Point3D();
				Vector3D lineDirection = new Vector3D();
				LinearPath sideWall = null;
				if (ArchType == ArchType.Center)
				{
					centerPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth / 2, ElevationMetadata.ActualRoughOpeningHeight);
					lineDirection = new Vector3D(0, -1);
					sideWall = new LinearPath(new Point3D[] { new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, 0),
					new Point3D(0, 0),
					new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight)});

				}
				else if (ArchType == ArchType.RightCornerRadius)
				{
					centerPoint = new Point3D(0, ElevationMetadata.RoughOpeningHeight);
					lineDirection = new Vector3D(1, -1);
					sideWall = new LinearPath(new Point3D[] { new Point3D(0, 0),
					new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight) });

				}
				else if (ArchType == ArchType.LeftCornerRadius)
				{
					centerPoint = new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.RoughOpeningHeight);
					lineDirection = new Vector3D(-1, -1);
					sideWall = new LinearPath(new Point3D[] { new Point3D(0, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight),
					new Point3D(ElevationMetadata.ActualRoughOpeningWidth, 0) });

				}

				// If the limit is small enough, it will just use the half way mark, due to concave width
				Double lowerRadiusLimit = (ArchType == ArchType.Center) ? ElevationMetadata.ActualRoughOpeningWidth / 2 : 2;
				Double ceilingRadiusLimit = (ArchType == ArchType.Center) ? double.MaxValue : Math.Min(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight);
				double distance = 0;
				if (ArchType == ArchType.Center)
				{
					// For Center the height is clamped between AH − min(W, AH) and AH − 1; for a
					// 40 by 60 opening that is 20 to 59.
					double yLimit = ElevationMetadata.ActualRoughOpeningHeight - Math.Min(ElevationMetadata.ActualRoughOpeningWidth, ElevationMetadata.ActualRoughOpeningHeight);
					var yFullLimit = ElevationMetadata.ActualRoughOpeningHeight - 1;

					if (yHeight < yLimit)
					{
						Toaster.ShowWarning($"{yLimit} is the min allowed height.");
						yHeight = yLimit;
					}
					else if (yHeight > yFullLimit)
					{
						Toaster.ShowWarning($"{yFullLimit} is the max allowed height.");
						yHeight = yFullLimit;
					}

					// This is the circle through both end heights and the head midpoint. With ends
					// at x 0 and 40, a height of 50 and the head at (20, 60), the center is at
					// (20, 35) and the radius is 25, which then becomes the slide distance.
					TestArc = new Circle(Plane.XY, new Point3D(EndPoint.X, yHeight), centerPoint, new Point3D(StartPoint.X, yHeight));
					TestArc.Regen(.01);



					distance = TestArc.Radius;

				}
				else if(ArchType != ArchType.Center)
				{
					// Corner types ignore yHeight and use the same fixed radius as the cursor fit.
					distance = ceilingRadiusLimit;
                }
				// The clamps mirror DrawNewRadiusLine but warn the user, since the value here came
				// from typed input.
				if (distance < lowerRadiusLimit)
				{
					Toaster.ShowWarning($"{lowerRadiusLimit} is the smallest allowed radius.");
					distance = lowerRadiusLimit;
				}
				if (distance > ceilingRadiusLimit)
				{
					Toaster.ShowWarning($"{ceilingRadiusLimit} is the largest allowed radius.");
					distance = ceilingRadiusLimit;
				}
				if (ArchType != ArchType.Center)
				{
					distance = Math.Sqrt(Math.Pow(distance, 2) + Math.Pow(distance, 2));
				}

				var rayPoint = (Point3D)centerPoint.Clone();
				GeneratorHelpers.TransformPointOnAngleAxis(((Vector2D)lineDirection).Angle, distance, rayPoint);

				var ceilingPoint = new Point3D(rayPoint.X, ElevationMetadata.RoughOpeningHeight);
				var rectHeight = rayPoint.DistanceTo(ceilingPoint);

				// Draw the arc
				Circle arcCircle = new Circle(Plane.XY, rayPoint, rectHeight);
				LinearPath arcPath = sideWall != null ? sideWall : ElevationMetadata.ElevationRegion?.GetLinearPath();
				Point3D[] intersectPoints = arcCircle.IntersectWith(arcPath);


				if (!intersectPoints.Any() || intersectPoints.Count() < 2)
					return;

				List<Point3D> validPoints = new();
				foreach (Point3D intersectPoint in intersectPoints)
				{
					var side = ArchRadiusModeDrawingBehavior.DetermineSide(rayPoint, new Vector3D(1, 0), intersectPoint);

					switch (side)
					{
						case Side.Right:
							validPoints.Add(intersectPoint);
							break;
						case Side.Left:
							break;
					}
				}
				validPoints = validPoints.OrderBy(p => p.X).ToList();
				var leftPoint = validPoints.First();
				var rightPoint = validPoints.Last();
				var buildArc = new Arc(Plane.XY, rayPoint, rightPoint, leftPoint);
				StartPoint = leftPoint;
				EndPoint = rightPoint;
				Radius = rectHeight;
				CenterPoint = rayPoint;
				MidPoint = buildArc.MidPoint;
				// Stage is set to Complete before the redraw, so the drawing shows the fitted arc
				// through DrawFixedArc instead of refitting it to the cursor.
				Stage = CurrentStage.Complete;
				ActiveDrawing?.Invalidate();
				ArcSetEvent?.Invoke(this, new ArcSetEventArgs(StartPoint, MidPoint, EndPoint, Radius));
			}
			catch (Exception ex)
			{
				Toaster?.ShowError("There was an issue updating the Arch Start Height, please try again.\r\n" + ex.Message);
			}

        }

        #endregion
    }
}
