/*
 * Horizontal alignment of an entrance description, with display labels.
 */
using System.ComponentModel;

namespace FendeVio.Models
{
		public enum EntranceDescriptionAlignment
		{
			[Description("Center")]
			Center,
            [Description("Left")]
            Left,
            [Description("Right")]
            Right
        }
}
