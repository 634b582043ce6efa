/*
 * Describes a vertical run by its lowest and highest Y. These values are either given directly or
 * read from a region's vertices. Runs built from a region also keep that region and its top and
 * bottom point lists, which are either computed from the region or passed in.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeVio.Core.Metadata.Generators;


namespace FendeVio.Core.Metadata
{
	public class MullionRun
	{
		/// <summary>
		/// Rejects an empty or reversed span, so Length is positive here. Region and both point
		/// lists stay null with this constructor.
		/// </summary>
		public MullionRun(double start, double end)
		{
			if (end <= start)
			{
				throw new ArgumentException("Mullion run does not have valid start and end values");
			}

			this.Item1 = start;
			this.Item2 = end;
		}

		public MullionRun(Region region)
		{
			// Regen with tolerance 0.01 fills Vertices when they are missing, so Min and Max have
			// points to read.
			if (region.Vertices == null)
			{
				region.Regen(0.01);
			}

			this.Item1 = region.Vertices.Min(p => p.Y);
			this.Item2 = region.Vertices.Max(p => p.Y);
			this.Region = region;
			var (topPoints, bottomPoints) = this.Region.GetTopBottomPoints();
			this.TopPoints = topPoints;
			this.BottomPoints = bottomPoints;
		}

		public MullionRun(Region region, List<Point3D> topPoints, List<Point3D> bottomPoints)
		{
			if (region.Vertices == null)
			{
				region.Regen(0.01);
			}

			this.Item1 = region.Vertices.Min(p => p.Y);
			this.Item2 = region.Vertices.Max(p => p.Y);
			this.Region = region;
			this.TopPoints = topPoints;
			this.BottomPoints = bottomPoints;
		}

		public double Item1 { get; set; }

		public double Item2 { get; set; }

		public double Length { get => this.Item2 - this.Item1; }

		public List<Point3D> TopPoints { get; set; }


		public List<Point3D> BottomPoints { get; set; }

		public Region Region { get; set; }


		/// <summary>The corners of the run's region, closed.</summary>
		public Point3D[] GetOutline() => Region.GetOutline();
	}
}
