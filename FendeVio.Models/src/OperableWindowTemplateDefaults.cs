/*
 * Builds the built-in operable window templates. Each call to GetDefaults creates a new list of
 * new template objects, so a caller may change what it gets without affecting later calls. The
 * three private factories, Hinged, Hung and Sliding, apply the same profile, deductions and glass
 * bite on all four sides, and differ only in template type, divide orientation and how
 * WindowPanels is built. Hinged and Sliding turn each Side in the array into one WindowPanel in
 * array order, so the array length sets the panel count; Hung always makes two panels, the second
 * swinging Bottom and the first swinging None or Top. The glass bite comes from the profile: 1.0 *
 * 0.375 = 0.375.
 */
namespace FendeVio.Models
{
	/// <summary>
	/// Holds no state, only constants and static factories, so the defaults depend on nothing but
	/// the constants below.
	/// </summary>
	public static class OperableWindowTemplateDefaults
	{
		/// <summary>
		/// DefaultGlassBite is scaled from this value, so changing it changes all four bites on
		/// every template; for example 2.0 gives 0.75.
		/// </summary>
		private const double DefaultProfile = 1.0;
		/// <summary>
		/// Zero width deduction, shared by all three factories.
		/// </summary>
		private const double DefaultWidthDeduct = 0.0;
		/// <summary>
		/// Zero height deduction, shared by all three factories.
		/// </summary>
		private const double DefaultHeightDeduct = 0.0;
		// Nominal 3/8" (9.5mm) takeouts on all sides.
		private const double DefaultGlassBite = DefaultProfile * 0.375;

		/// <summary>
		/// The built-in operable window templates.
		/// </summary>
		public static List<OperableWindowTemplate> GetDefaults() => new()
		{
			// --- Fixed ---
			Hinged("Fixed Light",                        "F",   new Side[] { Side.None }),

			// --- Hinged: single lite ---
			Hinged("Casement - Hinge Left",              "C/O", new Side[] { Side.Left }),
			Hinged("Casement - Hinge Right",             "C/O", new Side[] { Side.Right }),
			Hinged("Awning Out - Top Hinge",             "A/O", new Side[] { Side.Top }),
			Hinged("Hopper In - Bottom Hinge",           "H/I", new Side[] { Side.Bottom }),

			// --- Hinged: multi-panel (frame divides vertically) ---
			Hinged("2-Panel: Fixed + Casement",          "F-C/O",               new Side[] { Side.None, Side.Right }),
			Hinged("2-Panel: Casement + Fixed",          "C/O-F",               new Side[] { Side.Left, Side.None }),
			Hinged("2-Panel: Casement Pair",             "C/O-C/O",             new Side[] { Side.Left, Side.Right }),

			// --- Hinged: 3-panel (frame divides vertically) ---
			Hinged("3-Panel: Fixed - Projected - Fixed", "F-P/O-F",             new Side[] { Side.None, Side.Top, Side.None }),
			Hinged("3-Panel: Casement - Fixed - Casement", "C/O-F-C/O",       new Side[] { Side.Left, Side.None, Side.Right }),

			// --- Hung windows ---
			Hung("Single Hung (1/1) - Fixed Over Operable", "S/H", upperFixed: true),
			Hung("Double Hung (1/1) - Both Sashes Operable", "D/H", upperFixed: false),

			// --- Sliding ---
			Sliding("2-Panel Sliding: Fixed + Operable",                    "OX",  new Side[] { Side.None, Side.Left }),
			Sliding("2-Panel Sliding: Operable + Fixed",                    "XO",  new Side[] { Side.Right, Side.None }),
			Sliding("3-Panel Sliding: Operable - Fixed - Operable",  "XOX", new Side[] { Side.Right, Side.None, Side.Left }),
		};

		/// <summary>Hinged window (or fixed) — panels laid out left-to-right.</summary>
		private static StandardPanelWindowTemplate Hinged(string description, string showLabel, Side[] panels) => new(description)
		{
			ShowLabel        = showLabel,
			DefaultProfile   = DefaultProfile,
			WidthDeduct      = DefaultWidthDeduct,
			HeightDeduct     = DefaultHeightDeduct,
			LeftGlassBite    = DefaultGlassBite,
			RightGlassBite   = DefaultGlassBite,
			TopGlassBite     = DefaultGlassBite,
			BottomGlassBite  = DefaultGlassBite,
			Divide           = Orientation.Vertical,
			WindowPanels     = panels.Select(s => new WindowPanel { Swing = s }).ToList(),
		};

		/// <summary>Hung window — upper/lower split is always horizontal.</summary>
		private static HungWindowTemplate Hung(string description, string showLabel, bool upperFixed) => new(description)
		{
			ShowLabel        = showLabel,
			DefaultProfile   = DefaultProfile,
			WidthDeduct      = DefaultWidthDeduct,
			HeightDeduct     = DefaultHeightDeduct,
			LeftGlassBite    = DefaultGlassBite,
			RightGlassBite   = DefaultGlassBite,
			TopGlassBite     = DefaultGlassBite,
			BottomGlassBite  = DefaultGlassBite,
			Divide           = Orientation.Horizontal,
			WindowPanels     = new List<WindowPanel>
			{
				new WindowPanel { Swing = upperFixed ? Side.None   : Side.Top    },
				new WindowPanel { Swing = Side.Bottom                            },
			},
		};

		/// <summary>Sliding window — panels slide horizontally (frame divides vertically).</summary>
		private static SlidingWindowTemplate Sliding(string description, string showLabel, Side[] panels) => new(description)
		{
			ShowLabel        = showLabel,
			DefaultProfile   = DefaultProfile,
			WidthDeduct      = DefaultWidthDeduct,
			HeightDeduct     = DefaultHeightDeduct,
			LeftGlassBite    = DefaultGlassBite,
			RightGlassBite   = DefaultGlassBite,
			TopGlassBite     = DefaultGlassBite,
			BottomGlassBite  = DefaultGlassBite,
			Divide           = Orientation.Vertical,
			WindowPanels     = panels.Select(s => new WindowPanel { Swing = s }).ToList(),
		};
	}
}
