/*
 * Converts a show/hide flag to and from bool for both Json.NET and the MongoDB driver. It always
 * writes a plain boolean but reads several legacy forms. Both read paths agree: null means true,
 * an integer means true only when it is zero, and strings go through FromString, which treats
 * unrecognized text as true. Any other token or BSON type, such as a floating-point number or an
 * array, throws.
 */
using System;
using System.Globalization;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using IBsonReader = MongoDB.Bson.IO.IBsonReader;

namespace FendeVio.Models.Converters
{
    /// <summary>
    /// Accepts legacy show/hide states (Visible, Invisible, Excluded) and current JSON booleans.
    /// </summary>
    public sealed class LegacyDisplayStateToBooleanConverter : JsonConverter<bool>, IBsonSerializer<bool>
    {
        public Type ValueType => typeof(bool);

        public override void WriteJson(JsonWriter writer, bool value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        public override bool ReadJson(JsonReader reader, Type objectType, bool existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // An integer 0 maps to true and any other integer to false, so 0 reads as on and 1 as
            // off; a JSON null reads as on.
            return reader.TokenType switch
            {
                JsonToken.Null => true,
                JsonToken.Boolean => (bool)reader.Value!,
                JsonToken.Integer => Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture) == 0,
                JsonToken.String => FromString((string)reader.Value!),
                _ => throw new JsonSerializationException($"Cannot convert token {reader.TokenType} to a layer on/off bool.")
            };
        }

        public bool Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            IBsonReader reader = context.Reader;

            BsonType bsonType = reader.GetCurrentBsonType();

            // Mirrors ReadJson and also accepts Int64; each branch reads the current value, so the
            // reader moves past it.
            return bsonType switch
            {
                BsonType.Null => ReadNullAsOn(reader),
                BsonType.Boolean => reader.ReadBoolean(),
                BsonType.Int32 => reader.ReadInt32() == 0,
                BsonType.Int64 => reader.ReadInt64() == 0L,
                BsonType.String => FromString(reader.ReadString()),
                _ => throw new FormatException($"Cannot convert BSON {bsonType} to a layer on/off bool.")
            };
        }

        object IBsonSerializer.Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args) =>
            Deserialize(context, args);

        public void Serialize(BsonSerializationContext context, BsonSerializationArgs args, bool value)
        {
            context.Writer.WriteBoolean(value);
        }

        void IBsonSerializer.Serialize(BsonSerializationContext context, BsonSerializationArgs args, object value) =>
            Serialize(context, args, (bool)value);

        /// <summary>
        /// ReadNull moves the reader past the null value, as the typed reads do in the other
        /// branches, before the null is reported as on.
        /// </summary>
        private static bool ReadNullAsOn(IBsonReader reader)
        {
            reader.ReadNull();
            return true;
        }

        /// <summary>
        /// The checks run in this order: blank text gives true, then "true" or "false" through
        /// bool.TryParse, then an integer where zero means true, then the named states. For
        /// example, "Invisible" gives false, "0" gives true, "2" gives false, and any other word
        /// falls through to true.
        /// </summary>
        public static bool FromString(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return true;

            if (bool.TryParse(value, out bool boolResult))
                return boolResult;

            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int intResult))
                return intResult == 0;

            if (value.Equals("Visible", StringComparison.OrdinalIgnoreCase))
                return true;

            if (value.Equals("Invisible", StringComparison.OrdinalIgnoreCase) ||
                value.Equals("Excluded", StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }
    }
}
