using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Newtonsoft.Json;

namespace FendeVio.Models
{
    /// <summary>
    /// A structure that represents four double values. Used for print margins.
    /// </summary>
    [JsonConverter(typeof(QuartetValueConverter))]
    [BsonSerializer(typeof(QuartetOfDoublesBsonSerializer))]
    public class QuartetOfDoubles
    {
        public QuartetOfDoubles() { }

        public QuartetOfDoubles(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Left value
        /// </summary>
        public double Left { get; set; }
        /// <summary>
        /// Top value
        /// </summary>
        public double Top { get; set; }
        /// <summary>
        /// Right value
        /// </summary>
        public double Right { get; set; }
        /// <summary>
        /// Bottom value
        /// </summary>
        public double Bottom { get; set; }

        /// <summary>
        /// Parses a string in the form "1.0 2.5 3000 4" and places the values in the left, top, right, bottom, respectively.
        /// </summary>
        public static QuartetOfDoubles Parse(string s)
        {
            QuartetOfDoubles quartet = new QuartetOfDoubles();
            // Splits on single spaces only: "1  2 3 4" yields five parts and throws
            // FormatException.
            string[] splitS = s.Split(' ');
            if (splitS.Length != 4)
            {
                throw new FormatException(@"Invalid format for quartet of values. Value should be 4 numbers separated by spaces "
                + "'1.0 2.5 3000 4' but got '" + s + "'.");
            }
            // Parsing and ToString both use the current culture, so stored text such as "1,5"
            // depends on the culture in effect when it was written.
            quartet.Left = double.Parse(splitS[0]);
            quartet.Top = double.Parse(splitS[1]);
            quartet.Right = double.Parse(splitS[2]);
            quartet.Bottom = double.Parse(splitS[3]);

            return quartet;
        }

        /// <summary>
        /// Converts the value to a space-separated string with left, top, right, and bottom in that order,
        /// e.g., "1.0 2.0 3.25 4.0"
        /// </summary>
        public override string ToString()
        {
            // Same order as Parse (left, top, right, bottom), so Parse(ToString()) round-trips
            // within one culture.
            return $"{Left} {Top} {Right} {Bottom}";
        }
    }
    /// <summary>
    /// Converts a string of 4 space-separated floating point values into a <see cref="QuartetOfDoubles"/>.
    /// </summary>
    public class QuartetOfDoublesBsonSerializer : SerializerBase<QuartetOfDoubles>
    {
        public override QuartetOfDoubles Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            // Only BSON strings are accepted. A stored null, number or document throws
            // NotSupportedException.
            BsonType type = context.Reader.GetCurrentBsonType();
            switch (type)
            {
                case BsonType.String:
                    return QuartetOfDoubles.Parse(context.Reader.ReadString());

                default:
                    throw new NotSupportedException($"Cannot convert a {type} to a {nameof(QuartetOfDoubles)}.");
            }
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, QuartetOfDoubles value)
        {
            context.Writer.WriteString(value.ToString());
        }
    }
}
