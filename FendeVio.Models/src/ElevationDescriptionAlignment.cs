/*
 * Where an elevation's description is placed, as left, center or right combined with top or
 * bottom; Description holds the display label.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
		public enum ElevationDescriptionAlignment
		{
			[Description("Center Bottom")]
			CenterBottom,
			[Description("Center Top")]
			CenterTop,
			[Description("Left Bottom")]
			LeftBottom,
			[Description("Left Top")]
			LeftTop,
			[Description("Right Bottom")]
			RightBottom,
			[Description("Right Top")]
			RightTop
		}
}
