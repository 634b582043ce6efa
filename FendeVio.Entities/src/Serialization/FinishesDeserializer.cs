/*
 * Reads finishes from JSON in any of three shapes and writes them back in Json.NET's default form.
 * Null gives an empty Finishes. An object is treated as the legacy form and read slot by slot from
 * Finish0 to Finish9. An array is read directly as Finishes. Any other token gives null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FendeVio.Entities.Lists;
namespace FendeVio.Entities.Serialization
{
    /// <summary>
    /// To accomodate legacy format, where Finishes is a list of property pairs of "FinishN":"FinishName"
    /// </summary>
    public class FinishesDeserializer: JsonConverter
    {
        //...................................................................................
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        //...................................................................................
        {
            // JToken.FromObject uses a new default serializer, not the caller's, so this
            // converter's legacy handling and the caller's settings do not apply to the output.
            var jObject = JToken.FromObject(value);
            jObject.WriteTo(writer);
        }

        //...................................................................................
        public override object ReadJson(JsonReader reader,
                                        Type objectType,
                                        object existingValue,
                                        JsonSerializer serializer)
        //...................................................................................
        {
            if (reader.TokenType == JsonToken.Null) {
                // A null token gives an empty list rather than null, so callers can always
                // enumerate the result.
                return new Finishes();
            }

            if (reader.TokenType == JsonToken.StartObject) {
                var v = new Finishes();
                // Casting a missing property to string gives null, which TryAddLegacyFinish skips.
                // An object without some FinishN keys therefore loads without error.
                var jObject = (JObject)JToken.Load(reader);
                // Each slot keeps its column number as the Finish Index, so gaps remain. For
                // example, Finish0 "Clear", Finish1 "NoFinish" and Finish2 " Bronze " give two
                // finishes: Index 0 "Clear" and Index 2 "Bronze".
                TryAddLegacyFinish(v, 0, (string)jObject.Property("Finish0"));
                TryAddLegacyFinish(v, 1, (string)jObject.Property("Finish1"));
                TryAddLegacyFinish(v, 2, (string)jObject.Property("Finish2"));
                TryAddLegacyFinish(v, 3, (string)jObject.Property("Finish3"));
                TryAddLegacyFinish(v, 4, (string)jObject.Property("Finish4"));
                TryAddLegacyFinish(v, 5, (string)jObject.Property("Finish5"));
                TryAddLegacyFinish(v, 6, (string)jObject.Property("Finish6"));
                TryAddLegacyFinish(v, 7, (string)jObject.Property("Finish7"));
                TryAddLegacyFinish(v, 8, (string)jObject.Property("Finish8"));
                TryAddLegacyFinish(v, 9, (string)jObject.Property("Finish9"));
                return v;
            }
            if (reader.TokenType == JsonToken.StartArray)
            {
                var jArray = JToken.Load(reader);
                return jArray.ToObject<Finishes>();
            }
            // Any other token, such as a bare string or number, is not converted and gives null.
            return null;


        }

        //...................................................................................
        public override bool CanConvert(Type objectType)
        //...................................................................................
        {
            // Matches only the exact type List<Finish>, not subclasses, when the converter is
            // registered through serializer settings.
            return (objectType == typeof(List<Finish>));
        }

        //...................................................................................
        private static void TryAddLegacyFinish(Finishes finishes, int index, string name)
        //...................................................................................
        {
            // Trimming first means a name made only of spaces becomes empty and is skipped.
            name = name?.Trim();
            // Null, empty and the "NoFinish" marker all mean the slot holds no finish.
            if (name == "NoFinish" || string.IsNullOrEmpty(name)) return;

            finishes.Add(new Finish { Index = index, Name = name });

        }

    }
}
