using System.Collections.Generic;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models
{
public sealed class ResolvedMidRail
{
	public ResolvedMidRail(MidRail source, double height)
	{
		Source = source;
		Height = height;
	}

	/// <summary>The stored row this rail was resolved from.</summary>
	public MidRail Source
	{
		get;
	}

	/// <summary>Distance above the panel bottom to the rail's center, in inches.</summary>
	public double Height
	{
		get;
	}
}

public sealed class MidRailLayoutResult
{
	public MidRailLayoutResult(IReadOnlyList<ResolvedMidRail> drawn, int skippedCount)
	{
		Drawn = drawn;
		SkippedCount = skippedCount;
	}

	/// <summary>The rails that fit, in stored order, at their resolved heights.</summary>
	public IReadOnlyList<ResolvedMidRail> Drawn
	{
		get;
	}

	/// <summary>Rails that did not fit, counted from the end of the list.</summary>
	public int SkippedCount
	{
		get;
	}

	/// <summary>True when at least one rail could not be drawn.</summary>
	public bool HasOverflow => SkippedCount > 0;

	/// <summary>
	/// One shared instance is returned for every leaf that has no rails.
	/// </summary>
	public static MidRailLayoutResult Empty { get; } = new MidRailLayoutResult(
		System.Array.Empty<ResolvedMidRail>(),
		0);
}

public static class MidRailLayout
{
	/// <summary>Rail profiles are <see cref="DoorLeaf.DefaultProfile"/>-style increments; below this is floating point residue.</summary>
	public const double Epsilon = 1e-5;

	public static MidRailLayoutResult Resolve(DoorLeaf doorLeaf)
	{
		// A null leaf is treated as having no rails.
		List<MidRail> rails = doorLeaf?.MidRails;
		if(rails == null || rails.Count == 0)
		{
			return MidRailLayoutResult.Empty;
		}

		// Without equal spacing the stored heights are trusted and every rail is drawn, none
		// skipped.
		if(!doorLeaf.EquallySpacedMidRails)
		{
			ResolvedMidRail[] asStored = new ResolvedMidRail[rails.Count];
			for(int i = 0; i < rails.Count; i++)
			{
				asStored[i] = new ResolvedMidRail(rails[i], rails[i].Height);
			}
			return new MidRailLayoutResult(asStored, 0);
		}

		GetGlassSpan(doorLeaf, out double glassBottom, out double glassTop);
		double availableHeight = glassTop - glassBottom;

		//Walk down the list until a rail stops fitting; only whole rails are ever drawn, so
		//that rail and every rail after it are skipped.
		double[] profiles = new double[rails.Count];
		for(int i = 0; i < rails.Count; i++)
		{
			// A rail with no assembly found uses the leaf's DefaultProfile.
			profiles[i] = doorLeaf.GetMidRailAssembly(rails[i])?.Profile ?? doorLeaf.DefaultProfile;
		}

		int drawnCount = 0;
		double railsHeight = 0;
		for(int i = 0; i < profiles.Length; i++)
		{
			// Epsilon lets a stack that fills the span exactly, up to rounding, still fit.
			if(railsHeight + profiles[i] > availableHeight + Epsilon)
			{
				break;
			}
			railsHeight += profiles[i];
			drawnCount++;
		}

		int skippedCount = rails.Count - drawnCount;

		if(drawnCount == 0)
		{
			// Not even the first rail fits, so all of them are reported as skipped.
			return new MidRailLayoutResult(System.Array.Empty<ResolvedMidRail>(), skippedCount);
		}

		//Divide the leftover height into the equal divisions the drawn rails create. Below epsilon
		//counts as an exact fit so rounding can neither reorder rails nor open a sliver of void.
		double space = (availableHeight - railsHeight) / (drawnCount + 1);
		if(space < 0 && space > -Epsilon)
		{
			space = 0;
		}

		ResolvedMidRail[] drawn = new ResolvedMidRail[drawnCount];
		double consumed = 0;
		for(int i = 0; i < drawnCount; i++)
		{
			// Center is gap count times space, plus the profiles already stacked, plus half this
			// profile; the first rail above sits near 19.67 + 1 = 20.67.
			double center = glassBottom + space * (i + 1) + consumed + profiles[i] / 2;
			drawn[i] = new ResolvedMidRail(rails[i], center);
			consumed += profiles[i];
		}

		return new MidRailLayoutResult(drawn, skippedCount);
	}

	/// <summary>
	/// The space a mid rail may occupy, measured up from the panel bottom: above the bottom
	/// tube, below the top tube of the opening left after the gaps and threshold.
	/// </summary>
	public static void GetGlassSpan(DoorLeaf doorLeaf, out double glassBottom, out double glassTop)
	{
		double bottomProfile = GetProfile(doorLeaf, AssemblyType.BottomTube);
		double topProfile = GetProfile(doorLeaf, AssemblyType.TopTube);
		// Example: opening 84, top gap 0.125, threshold 0.5, bottom gap 0.125 leaves 83.25 before
		// the tubes are taken off.
		double openingHeight = doorLeaf.OpeningHeight - doorLeaf.TopGap - doorLeaf.ThresholdHeight - doorLeaf.BottomGap;

		glassBottom = bottomProfile;
		glassTop = openingHeight - topProfile;
	}

	public static double GetProfile(DoorLeaf doorLeaf, AssemblyType type)
	{
		// A missing tube assembly, or a null Assemblies list, falls back to DefaultProfile.
		DoorLeafAssembly assembly = doorLeaf.Assemblies?.Find(a => a.Type == type);
		return assembly == null ? doorLeaf.DefaultProfile : assembly.Profile;
	}
}
}
