/*
 * Dimension format choice, where zero means use the global default setting.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
		public enum DimensionMeasurmentFormat
		{
			[Description("Default Setting")]
			GlobalDefault = 0,
			[Description("Fraction")]
			Fraction = 1,
			[Description("Decimal")]
			Decimal = 2
		}
}
