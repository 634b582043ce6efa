using Newtonsoft.Json;

namespace FendeVio.Models
{
	/// <summary>
	/// For fields that have four values, otherwise used on margins mostly.
	/// </summary>
	[JsonConverter(typeof(QuartetValueConverter))]
	public class QuartetValue<T>
	{
		public QuartetValue()
		{
		}

		/// <summary>
		/// The argument order is top, right, bottom, left, which differs from the left-first order
		/// of QuartetOfDoubles.
		/// </summary>
		public QuartetValue(T top, T right, T bottom, T left)
		{
			Top = top;
			Right = right;
			Bottom = bottom;
			Left = left;
		}

		public T Top { get; set; }
		public T Right { get; set; }
		public T Bottom { get; set; }
		public T Left { get; set; }
	}
}
