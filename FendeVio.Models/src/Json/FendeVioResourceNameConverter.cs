/*
 * Converts FendeVioResourceName values between JSON and objects. A string token is parsed with
 * FendeVioResourceName.Parse. An object token is assembled from its ownerType, resourceType,
 * vendorId and resourceName properties. Null or blank input yields null. Writing always emits the
 * string form from ToString, so the object form is only ever read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FendeVio.Models.Json;

public class FendeVioResourceNameConverter : JsonConverter<FendeVioResourceName?>
{
    public override FendeVioResourceName? ReadJson(JsonReader reader, Type objectType, FendeVioResourceName? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        if (reader.TokenType == JsonToken.String)
        {
            // Parse as a URI string if this seems like a URI
            var val = (string)reader.Value;
            // Whitespace-only strings count as blank and give null rather than an error.
            if (string.IsNullOrWhiteSpace(val))
                return null;

            // Heuristically check if it looks like a URI;
            // if it doesn't contain a colon or slash, return null.
            if (!val.Contains(":") && !val.Contains("/"))
                return null;

            // For example, "a/b" or "x:y" reach Parse, while "plain" gives null.
            return FendeVioResourceName.Parse(val);
        }
        else if (reader.TokenType == JsonToken.StartObject)
        {
            JObject jObject = JObject.Load(reader);
            // When a part is missing the object form uses defaults: owner CALVOBEX, resource type
            // "detail" and no vendor. Only resourceName is required.
            ResourceOwnerType ownerType;
            if (jObject.TryGetValue("ownerType", System.StringComparison.OrdinalIgnoreCase, out JToken? _ownerType))
            {
                // ownerType is read as a JSON number and cast to ResourceOwnerType.
                ownerType = (ResourceOwnerType)_ownerType.Value<int>();
            }
            else
            {
                ownerType = ResourceOwnerType.CALVOBEX;
            }
            string resourceType;
            if (jObject.TryGetValue("resourceType", System.StringComparison.OrdinalIgnoreCase, out JToken? _resourceType))
            {
                // resourceType is taken as given, with no check against a list of allowed values.
                resourceType = _resourceType.Value<string>();
            }
            else
            {
                resourceType = "detail";
            }
            string? vendorId;
            if (jObject.TryGetValue("vendorId", System.StringComparison.OrdinalIgnoreCase, out JToken? _vendorId))
            {
                vendorId = _vendorId.Value<string?>();
            }
            else
            {
                vendorId = null;
            }
            // Property names in the object form match ignoring case, so "ResourceName" is accepted
            // too.
            if (!jObject.TryGetValue("resourceName", System.StringComparison.OrdinalIgnoreCase, out JToken? _resourceName_))
            {
                throw new JsonSerializationException("ResourceName is required.");
            }
            var resourceNameStr = _resourceName_.Value<string>();

            return new FendeVioResourceName(ownerType, resourceType, vendorId, resourceNameStr);
        }
        // Any other token, such as a number or an array, ends here.
        throw new JsonSerializationException($"Invalid resource name format. Expected token type 'string' but got '{reader.TokenType}'");
    }

    public override void WriteJson(JsonWriter writer, FendeVioResourceName? value, JsonSerializer serializer)
    {
        if (value is null)
            writer.WriteNull();
        else
        {
            writer.WriteValue(value.ToString());
        }
    }
}
