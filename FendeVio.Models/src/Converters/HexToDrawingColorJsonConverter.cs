/*
 * Converts System.Drawing.Color values to and from JSON strings in hex notation. WriteJson hands
 * the color to ColorUtils.ColorToHex. ReadJson accepts only a string token that starts with '#'
 * and passes it on to ColorUtils.ParseColorFromHex. Any other shape of input ends in a
 * JsonSerializationException.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;

namespace FendeVio.Models.Converters
{
    internal static class ColorUtils
    {
        internal static string ColorToHex(Color value)
        {
            // Alpha is left out when it is fully opaque, so A=255, R=16, G=32, B=48 gives
            // "#102030", while A=128 gives "#80102030". ParseColorFromHex reads both forms back.
            var valAStr = value.A == 255 ? string.Empty : string.Format("{0:X2}", value.A);
            return $"#{valAStr}{value.R:X2}{value.G:X2}{value.B:X2}";
        }

        internal static Color ParseColorFromHex(string hexColor)
        {
            int alpha, red, green, blue;
            // The length alone picks the layout: 7 characters means "#RRGGBB" with alpha set to
            // 255, and 9 means "#AARRGGBB". The first character is skipped and not checked here.
            if (hexColor.Length == 7)
            {
                alpha = 255;
                // Convert.ToInt32 with base 16 throws FormatException on characters that are not
                // hex digits, such as those in "#GG0000".
                red = Convert.ToInt32(hexColor.Substring(1, 2), 16);
                green = Convert.ToInt32(hexColor.Substring(3, 2), 16);
                blue = Convert.ToInt32(hexColor.Substring(5, 2), 16);
                return Color.FromArgb(alpha, red, green, blue);
            }
            else if (hexColor.Length == 9)
            {
                alpha = Convert.ToInt32(hexColor.Substring(1, 2), 16);
                red = Convert.ToInt32(hexColor.Substring(3, 2), 16);
                green = Convert.ToInt32(hexColor.Substring(5, 2), 16);
                blue = Convert.ToInt32(hexColor.Substring(7, 2), 16);
                return Color.FromArgb(alpha, red, green, blue);
            }
            else
            {
                throw new JsonSerializationException($"Invalid color format. Expected a string of length 7 or 9 but got {hexColor.Length}");
            }
        }
    }

    public class HexToDrawingColorJsonConverter : JsonConverter<Color>
    {
        public override void WriteJson(JsonWriter writer, Color value, JsonSerializer serializer)
        {
            writer.WriteValue(ColorUtils.ColorToHex(value));
        }

        public override Color ReadJson(JsonReader reader, Type objectType, Color existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                string val = (string)reader.Value;
                if (val.StartsWith("#"))
                {
                    return ColorUtils.ParseColorFromHex(val);
                }
                else
                {
                    throw new JsonSerializationException("Invalid color format. Expected a string starting with '#' but got '" + val + "'");
                }
            }

            throw new JsonSerializationException($"Invalid color format. Expected token type 'string' but got '{reader.TokenType}'");
        }
    }
}
