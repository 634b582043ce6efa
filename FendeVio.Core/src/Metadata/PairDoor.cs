/*
 * Builds and draws a two-leaf door inside an entrance opening. DefineMetadata splits the opening
 * at DoorsCenterX into a left leaf (index 1) and a right leaf (index 2). For each leaf it adds
 * hinge stile, center stile, top rail, bottom rail and optional mid rail regions to
 * RegionWrappers, and records the whole leaf as a swing region. It then takes the lites from the
 * opening minus those regions and passes them to glass stop and lite creation. Draw must run
 * afterwards, since it reads the wrappers and DoorsCenterX to place two handles and draw swing
 * marks before the base drawing.
 */
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using FendeVio.Core.Metadata.Generators;
using FendeVio.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Models;
using FendeVio.Models.Assemblies;
using FendeVio.Core.Extensions;
using FendeVio.Core.Entrances.Geometry;

namespace FendeVio.Core.Metadata
{
	public class PairDoor : MetaDoorLeaf
	{
		private List<Region> LeafRegions { get; set; } = new List<Region>();

		public PairDoor(DoorLeaf doorLeaf) : base(doorLeaf)
		{
		}

		/// <summary>
		/// Vertical line where the two leaves meet. DefineMetadata sets it, and Draw uses it only
		/// when a stile region cannot give a handle position.
		/// </summary>
		private double DoorsCenterX { get; set; }

		public override void Draw(IList<Entity> entities, MetaDoorLeaf doorLeaf)
		{
			// Y at which both handle blocks are inserted.
			var doorHeight = 41.25;

			// Each handle follows the lock or meeting stile of its leaf: index 1 is the left leaf
			// and index 2 the right, as DefineMetadata numbers them.
			var doorCWrapper = RegionWrappers.FirstOrDefault(dc => dc.LeafIndex == 1 && dc.Assembly.Type is AssemblyType.LockStile or AssemblyType.MeetingStile);
			var doorAWrapper = RegionWrappers.FirstOrDefault(dc => dc.LeafIndex == 2 && dc.Assembly.Type is AssemblyType.LockStile or AssemblyType.MeetingStile);

			double? xAxis1 = null;

			if (doorCWrapper != null)
			{
				// The region may not have been regenerated yet; Regen fills Vertices so its X
				// extent can be read.
				if (doorCWrapper.Region.Vertices == null)
				{
					doorCWrapper.Region.Regen(0.01);
				}
				// Regions with fewer than four vertices are skipped, leaving the fallback.
				// Otherwise the axis is the middle of the stile's X extent, so minX 33.75 and maxX
				// 35.75 give 34.75.
				if (doorCWrapper.Region.Vertices?.Length > 3)
				{
					var minX = doorCWrapper.Region.GetMinX();
					var maxX = doorCWrapper.Region.GetMaxX();
					xAxis1 = (maxX - minX) / 2 + minX;
				}
			}

			if (xAxis1 == null)
			{
				// The fallback puts the left handle 1.25 left of the meeting line, matching the
				// right handle's 1.25 to the right.
				xAxis1 = this.DoorsCenterX - 1.25;
			}

			double? xAxis2 = null;

			if (doorAWrapper != null)
			{
				if (doorAWrapper.Region.Vertices == null)
				{
					doorAWrapper.Region.Regen(0.01);
				}
				if (doorAWrapper.Region.Vertices?.Length > 3)
				{
					var minX = doorAWrapper.Region.GetMinX();
					var maxX = doorAWrapper.Region.GetMaxX();
					xAxis2 = (maxX - minX) / 2 + minX;
				}
			}

			if (xAxis2 == null)
			{
				xAxis2 = this.DoorsCenterX + 1.25;
			}

			var handle1 = new BlockReference(xAxis1 ?? 0, doorHeight, 0, "WBP_DoorHandleBlock", 0);
			var handle2 = new BlockReference(0, 0, 0, "WBP_DoorHandleBlock", 0);
			// Mirroring happens at the origin before the move; translating first would also flip
			// the handle's position across X = 0.
			handle2.Scale(-1, 1, 1);
			handle2.Translate(xAxis2 ?? 0, doorHeight, 0);

			entities.Add(handle1);
			entities.Add(handle2);


			// Swings are drawn from the leaf rectangles that DefineMetadata collected, before the
			// base class draws.
			this.CreateDoorSwings(this.DoorSwingRegions, entities);
			base.Draw(entities, doorLeaf);
		}

		/// <summary>
		/// Any exception, including the guard ones below, goes to the error logger and is not
		/// rethrown, so regions added before the failure stay in the lists.
		/// </summary>
		public override void DefineMetadata(Elevation elevation, ElevationMetadata metadata, MetaEntrance entrance, IErrorLogger errorLogger)
		{
			var sharedLogic = new SharedGenerator();
			try
			{
				if (entrance.DaylightOpeningRegionMinusSubFrame == null)
				{
					throw new Exception("DaylightOpeningRegionMinusSubFrame is null");
				}
				if (entrance.DoorLeaf1 == null)
				{
					throw new Exception("DoorLeaf1 is null");
				}

				this.OpeningRegion = entrance.DaylightOpeningRegionMinusSubFrame;
				// The opening returned by RemoveDeduct replaces the daylight opening, and all
				// points below are read from it.
				this.OpeningRegion = this.RemoveDeduct(entrance, this.OpeningRegion);

				DoorLeaf leaf = entrance.DoorLeaf1;
				if (leaf.Hand != Hand.Pair)
				{
					throw new Exception("PairDoor must be of hand type Pair");
				}

				var (topPoints, bottomPoints) = this.OpeningRegion.GetTopBottomPoints();

				// Showroom doors put the meeting line at the left leaf width, other doors at half
				// the opening; both shift it left by half the width deduct. With left edge 0,
				// OpeningWidth 72 and DoorWidthDeduct 0.5, the line is at 35.75.
				if (leaf.IsShowroomDoors)
				{
					this.DoorsCenterX = bottomPoints.First().X + leaf.LeftLeafWidth - leaf.DoorWidthDeduct / 2;
				}
				else
				{
					this.DoorsCenterX = bottomPoints.First().X + leaf.OpeningWidth / 2 - leaf.DoorWidthDeduct / 2;
				}

				// Top and bottom come from the first points, and left and right from the first and
				// last bottom points, so the two leaves span that full width.
				var top = topPoints.First().Y;
				var bottom = bottomPoints.First().Y;
				var left = bottomPoints.First().X;
				var right = bottomPoints.Last().X;

				// Both leaves hinge on their outer stile; where they meet, an active leaf has its
				// lock stile and an inactive one its meeting stile, as the leaf editor stores them.
				var (leftActive, rightActive) = EntranceElevationGeometryBuilder.ResolveActiveLeaves(leaf.ActiveLeaf);
				var stile = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, AssemblyType.HingeStile);
				var rightMeetingStile = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, rightActive ? AssemblyType.LockStile : AssemblyType.MeetingStile);
				var leftMeetingStile = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, leftActive ? AssemblyType.LockStile : AssemblyType.MeetingStile);
				var topRail = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, AssemblyType.TopRail);
				var bottomRail = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, AssemblyType.BottomRail);

				// Closes the outline by appending a clone of the first corner, so the path ends
				// where it starts without sharing that point instance.
				Region CreateRegion(params Point3D[] corners)
				{
					var closedPath = corners.Concat(new[] { (Point3D)corners[0].Clone() }).ToArray();
					return new Region(new LinearPath(closedPath));
				}

				// Mid rail Y comes only from leaf values: RailCenter 36, Profile 4, BottomDoorGap
				// 0.5 and DoorHeightDeduct 1 give a rail from 35 to 39. Its X span is passed in by
				// the caller.
				void AddMidRail(double fromX, double toX, int leafNumber)
				{
					var midRail = sharedLogic.GetDefaultDoorLeafAssemblyByType(leaf, AssemblyType.MidRail);
					var railBottom = leaf.RailCenter - midRail.Profile / 2 + leaf.BottomDoorGap + leaf.DoorHeightDeduct / 2;
					var railTop = railBottom + midRail.Profile;
					var railRegion = CreateRegion(
						new Point3D(fromX, railBottom),
						new Point3D(toX, railBottom),
						new Point3D(toX, railTop),
						new Point3D(fromX, railTop));
					this.RegionWrappers.Add(new DoorRegionsWrapper(midRail, railRegion, leafNumber));
				}

				// Both leaf outlines share the DoorsCenterX edge: the left one runs from the left
				// edge to it, the right one from it to the right edge.
				this.LeafOutlines.Add(new LinearPath(
					new Point3D(left, bottom),
					new Point3D(this.DoorsCenterX, bottom),
					new Point3D(this.DoorsCenterX, top),
					new Point3D(left, top),
					new Point3D(left, bottom)));

				this.LeafOutlines.Add(new LinearPath(
					new Point3D(this.DoorsCenterX, bottom),
					new Point3D(right, bottom),
					new Point3D(right, top),
					new Point3D(this.DoorsCenterX, top),
					new Point3D(this.DoorsCenterX, bottom)));

				// left leaf
				var leftBottom = (Point3D)bottomPoints.First().Clone();
				// The left hinge stile runs inward from the left edge by its profile, and the
				// center stile runs back from the center line by its profile. The top rail hangs
				// down from the top and the bottom rail rises from the bottom, both between the
				// two stiles.
				var leftTop = (Point3D)topPoints.First().Clone();
				var leftStileTop = new Point3D(leftTop.X + stile.Profile, leftTop.Y);
				var leftStileBottom = new Point3D(leftBottom.X + stile.Profile, leftBottom.Y);
				this.RegionWrappers.Add(new DoorRegionsWrapper(stile, CreateRegion(leftBottom, leftStileBottom, leftStileTop, leftTop), 1));

				var leftCenterBottom = new Point3D(this.DoorsCenterX, bottom);
				var leftCenterTop = new Point3D(this.DoorsCenterX, top);
				var leftMeetingTop = new Point3D(this.DoorsCenterX - leftMeetingStile.Profile, top);
				var leftMeetingBottom = new Point3D(this.DoorsCenterX - leftMeetingStile.Profile, bottom);
				this.RegionWrappers.Add(new DoorRegionsWrapper(leftMeetingStile, CreateRegion(leftMeetingBottom, leftCenterBottom, leftCenterTop, leftMeetingTop), 1));

				var leftRailTop = (Point3D)leftStileTop.Clone();
				var leftRailTopInner = new Point3D(leftRailTop.X, leftRailTop.Y - topRail.Profile);
				var leftRailTopMeetingInner = new Point3D(leftMeetingTop.X, leftRailTop.Y - topRail.Profile);
				var leftRailTopMeeting = new Point3D(leftMeetingTop.X, leftRailTop.Y);
				this.RegionWrappers.Add(new DoorRegionsWrapper(topRail, CreateRegion(leftRailTopInner, leftRailTopMeetingInner, leftRailTopMeeting, leftRailTop), 1));

				var leftRailBottom = (Point3D)leftStileBottom.Clone();
				var leftRailBottomInner = new Point3D(left + stile.Profile, bottom + bottomRail.Profile);
				var leftRailBottomMeetingInner = new Point3D(this.DoorsCenterX - leftMeetingStile.Profile, bottom + bottomRail.Profile);
				var leftRailBottomMeeting = new Point3D(this.DoorsCenterX - leftMeetingStile.Profile, bottom);
				this.RegionWrappers.Add(new DoorRegionsWrapper(bottomRail, CreateRegion(leftRailBottom, leftRailBottomMeeting, leftRailBottomMeetingInner, leftRailBottomInner), 1));

				// The mid rail spans the same gap as the other rails, between the inner faces of
				// the two stiles.
				if (leaf.HasMidRail)
				{
					AddMidRail(left + stile.Profile, this.DoorsCenterX - leftMeetingStile.Profile, 1);
				}

				// The swing region is the whole left leaf, not only its frame.
				this.DoorSwingRegions.Add(CreateRegion(leftBottom, leftCenterBottom, leftCenterTop, leftTop));

				// right leaf
				var rightTop = (Point3D)topPoints.Last().Clone();
				// The right leaf mirrors the left: its hinge stile runs inward from the right edge
				// and its center stile outward from the center line, with rails between them, all
				// tagged leaf index 2.
				var rightBottom = (Point3D)bottomPoints.Last().Clone();
				var rightStileBottom = new Point3D(rightBottom.X - stile.Profile, rightBottom.Y);
				var rightStileTop = new Point3D(rightTop.X - stile.Profile, rightTop.Y);
				this.RegionWrappers.Add(new DoorRegionsWrapper(stile, CreateRegion(rightStileBottom, rightBottom, rightTop, rightStileTop), 2));

				var rightCenterBottom = new Point3D(this.DoorsCenterX, bottom);
				var rightCenterTop = new Point3D(this.DoorsCenterX, top);
				var rightMeetingTop = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, top);
				var rightMeetingBottom = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, bottom);
				this.RegionWrappers.Add(new DoorRegionsWrapper(rightMeetingStile, CreateRegion(rightCenterBottom, rightMeetingBottom, rightMeetingTop, rightCenterTop), 2));

				var rightRailTopMeeting = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, top);
				var rightRailTopMeetingInner = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, top - topRail.Profile);
				var rightRailTopInner = new Point3D(rightStileTop.X, top - topRail.Profile);
				var rightRailTop = new Point3D(rightStileTop.X, top);
				this.RegionWrappers.Add(new DoorRegionsWrapper(topRail, CreateRegion(rightRailTopMeetingInner, rightRailTopInner, rightRailTop, rightRailTopMeeting), 2));

				var rightRailBottomMeeting = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, bottom);
				var rightRailBottomMeetingInner = new Point3D(this.DoorsCenterX + rightMeetingStile.Profile, bottom + bottomRail.Profile);
				var rightRailBottomInner = new Point3D(right - stile.Profile, bottom + bottomRail.Profile);
				var rightRailBottom = new Point3D(right - stile.Profile, bottom);
				this.RegionWrappers.Add(new DoorRegionsWrapper(bottomRail, CreateRegion(rightRailBottomMeeting, rightRailBottom, rightRailBottomInner, rightRailBottomMeetingInner), 2));

				if (leaf.HasMidRail)
				{
					AddMidRail(this.DoorsCenterX + rightMeetingStile.Profile, right - stile.Profile, 2);
				}

				this.DoorSwingRegions.Add(CreateRegion(rightCenterBottom, rightBottom, rightTop, rightCenterTop));

				// Lites come from the opening and every frame region. Each is regenerated and then
				// sorted by minimum X, so they run left to right.
				List<Region> liteRegions = this.GetOpeningRegionMinusCuts(this.OpeningRegion, this.RegionWrappers);
				foreach (Region liteRegion in liteRegions)
				{
					liteRegion.Regen(0.01);
				}
				liteRegions.Sort((r1, r2) => r1.GetMinX().CompareTo(r2.GetMinX()));

				// Glass stops are added only when the leaf lists a GlassStop assembly.
				if (leaf.Assemblies.FirstOrDefault(a => a.Type == AssemblyType.GlassStop) != null)
				{
					this.AddGlassStops(leaf, liteRegions);
				}

				this.CreateDoorLites(entrance, liteRegions, metadata);
			}
			catch (Exception ex)
			{
				errorLogger.Catch2(ex, true, null);
			}
		}

		/// <summary>
		/// Draws one open three-point line per leaf, leftmost first. Height here is half the leaf
		/// height, which puts the middle point at mid-height: Y 0 to 84 places it at 42.
		/// </summary>
		private void CreateDoorSwings(List<Region> dLOpenings, IList<Entity> entities)
		{
			List<Region> isortedOpenings = dLOpenings.OrderBy(r => r.GetMinX()).ToList();
			for (int i = 0; i < isortedOpenings.Count(); i++)
			{
				Region opening = isortedOpenings[i];
				var y0 = opening.GetMinY();
				var height = (opening.GetMaxY() - opening.GetMinY()) / 2;
				var y1 = opening.GetMaxY();

				var minX = opening.GetMinX();
				var maxX = opening.GetMaxX();

				// The leftmost leaf's middle point sits on its left edge, where the left hinge
				// stile is. Every other leaf gets it on its right edge.
				if (i == 0) //then LR door
				{
					//LR
					var p1_LR = new Point3D(maxX, y0);
					var p2_LR = new Point3D(minX, y0 + height);
					var p3_LR = new Point3D(maxX, y1);

					List<Point3D> points_LR = new List<Point3D>() { p1_LR, p2_LR, p3_LR, };
					LinearPath arc = new LinearPath(points_LR);
					arc.LayerName = "WBP_DoorSwing";
					entities.Add(arc);
				}
				else
				{
					//for RL
					var p1_RL = new Point3D(minX, y0);
					var p2_RL = new Point3D(maxX, y0 + height);
					var p3_RL = new Point3D(minX, y1);

					List<Point3D> points_RL = new List<Point3D>() { p1_RL, p2_RL, p3_RL, };

					LinearPath arc = new LinearPath(points_RL);
					arc.LayerName = "WBP_DoorSwing";
					entities.Add(arc);
				}
			}
		}

		/// <summary>
		/// Returns 1 per entrance and 2 per door leaf. PerDoorLite returns 4 with a mid rail and 2
		/// without. Any other type throws InvalidOperationException naming the type and this class.
		/// </summary>
		public override double GetAccessoryComponentCount(AccessoryType type)
		{
			switch (type)
			{
				case AccessoryType.PerEntrance:
					return 1;
				case AccessoryType.PerDoorLite:
					if (this.DoorLeaf.HasMidRail)
					{
						return 4;
					}
					return 2;
				case AccessoryType.PerDoorLeaf:
					return 2;
				default:
					throw new InvalidOperationException(string.Format("Accessory Type \"{0}\" is not supported by door type \"{1}\"", type, this.GetType().Name));
			}
		}
	}
}
