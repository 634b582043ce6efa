/*
 * Holds four doubles that are stored in MongoDB as one space-separated string in Left Top Right
 * Bottom order. Serialize writes ToString() and Deserialize reads string values back through
 * Parse, so those two must keep the same order. Any other BSON type throws NotSupportedException.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;

namespace FendeVio.Models
{
	/// <summary>
	/// Four real numbers (doubles)
	/// </summary>
	[JsonConverter(typeof(QuartetValueConverter))]
	[BsonSerializer(typeof(QuartetOfDoublesBsonSerializer))]
	public class QuartetOfDoubles
	{
		public QuartetOfDoubles()
		{
		}

		public QuartetOfDoubles(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public static QuartetOfDoubles Parse(string s)
		{
			QuartetOfDoubles qd = new QuartetOfDoubles();

			// Splits on single spaces, so leading, trailing or doubled spaces create empty entries
			// that fail the count check or the number parsing.
			var arr = s.Split(' ');
			if (arr.Length != 4)
				throw new FormatException(
					"Invalid format for quartet of values. Value should be 4 numbers separated by spaces '1.0 2.5 3000 4' but got '" +
					s + "'.");

			// Parse and the ToString interpolation both use the current culture, so stored text
			// reads back only under a culture with the same number format.
			qd.Left = double.Parse(arr[0]);
			qd.Top = double.Parse(arr[1]);
			qd.Right = double.Parse(arr[2]);
			qd.Bottom = double.Parse(arr[3]);

			return qd;
		}

		public override string ToString()
		{
			return $"{Left} {Top} {Right} {Bottom}";
		}
	}

	public class QuartetOfDoublesBsonSerializer : SerializerBase<QuartetOfDoubles>
	{
		public override QuartetOfDoubles Deserialize(BsonDeserializationContext context,
			BsonDeserializationArgs args)
		{
			var t = context.Reader.GetCurrentBsonType();
			switch (t)
			{
				case BsonType.String:
					return QuartetOfDoubles.Parse(context.Reader.ReadString());
			}

			throw new NotSupportedException($"Cannot convert a {t} to a {nameof(QuartetOfDoubles)}.");
		}

		public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, QuartetOfDoubles value)
		{
			context.Writer.WriteString(value.ToString());
		}
	}
}
