/*
 * Reads polymorphic GlassProductLayer objects from JSON. It switches on the "layerType" string to
 * create a laminating, lite or insulating layer, then lets the serializer populate it from the
 * loaded object. A JSON null gives null, and a missing or unknown discriminator throws
 * JsonReaderException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FendeVio.Models.Json;

public class GlassProductLayerConverter : JsonConverter
{
    public override bool CanWrite
    {
        get
        {
            return false;
        }
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Load JObject from stream
        JObject jObject = JObject.Load(reader);
        // The property name matches ignoring case, but its value must match one of the three names
        // exactly, so "liteLayer" is rejected.
        if (jObject.TryGetValue("layerType", System.StringComparison.OrdinalIgnoreCase, out JToken? jLayerType))
        {
            var layerType = jLayerType.Value<string>();

            GlassProductLayer layer = layerType switch
            {
                "LaminatingLayer" => new LaminatingLayer(),
                "LiteLayer" => new LiteLayer(),
                "InsulatingLayer" => new InsulatingLayer(),
                _ => throw new JsonReaderException("Unknown layer type: " + layerType)
            };

            serializer.Populate(jObject.CreateReader(), layer);
            return layer;
        }
        else
        {
            throw new JsonReaderException("GlassProductLayer missing a discriminator property. Expected a property called 'layerType' with a string value.");
        }
    }

    public override bool CanConvert(Type objectType)
    {
        // Subclasses also match, so a property typed as LiteLayer is read through this converter
        // too and is still switched on its discriminator.
        return typeof(GlassProductLayer).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }
}
