/*
 * Writes a nullable Color as a hex string produced by ColorUtils, or as JSON null. It reads the
 * color back only from a string that starts with '#' or from null, and leaves the parsing itself
 * to ColorUtils.ParseColorFromHex.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace FendeVio.Models.Converters
{
    /// <summary>
    /// Json.NET converter for Nullable&lt;Color&gt; stored as '#'-prefixed hex strings.
    /// </summary>
    public class NullableHexToDrawingColorJsonConverter : JsonConverter<Color?>
    {
        public override void WriteJson(JsonWriter writer, Color? color, JsonSerializer serializer)
        {
            if (!color.HasValue)
            {
                writer.WriteNull();
                return;
            }

            var hex = ColorUtils.ColorToHex(color.Value);
            writer.WriteValue(hex);
        }

        public override Color? ReadJson(JsonReader reader, Type objectType, Color? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var value = (string)reader.Value!;
                // The prefix check is ordinal, so only a literal '#' passes; the rejected value is
                // repeated in the exception message.
                if (!value.StartsWith("#", StringComparison.Ordinal))
                {
                    throw new JsonSerializationException("Invalid color format. Expected a string starting with '#' but got '" + value + "'");
                }

                return ColorUtils.ParseColorFromHex(value);
            }

            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Any other token, such as a number or an object, throws instead of giving null.
            throw new JsonSerializationException($"Invalid color format. Expected token type 'string' but got '{reader.TokenType}'");
        }
    }
}
