/*
 * Stores QuartetOfDoubles values as a single JSON string. Writing uses the value's ToString, and
 * reading passes the token's string value to QuartetOfDoubles.Parse.
 */
using Newtonsoft.Json;
using System;

namespace FendeVio.Models.Json;

public class QuartetValueOfDoubleConverter : JsonConverter<QuartetOfDoubles?>
{
    public override void WriteJson(JsonWriter writer, QuartetOfDoubles? value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }

    public override QuartetOfDoubles? ReadJson(JsonReader reader, Type objectType, QuartetOfDoubles? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        return QuartetOfDoubles.Parse((string)reader.Value);
    }
}
