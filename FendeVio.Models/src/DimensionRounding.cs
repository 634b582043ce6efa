/*
 * Rounding step for dimensions; Raw is labelled as 1/32 inch.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
		public enum DimensionRounding
		{
			[Description("1/32\"")]
			Raw = 0,
			[Description("1/16\"")]
			NearestSixteenth = 1,
			[Description("1/8\"")]
			NearestEighth = 2
		}
}
