/*
 * Reads polymorphic Annotation objects from JSON. ReadJson loads the whole object and picks a
 * concrete subclass from its "type" property through GetTypeFromDiscriminatorValue. The serializer
 * then fills that instance's properties from the same object. Writing is left to Json.NET's
 * default handling because CanWrite is false.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendeVio.Models.Json
{
    public class AnnotationConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET never calls WriteJson, so its exception is not reached
        /// during serialization.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Annotation).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            Annotation target;

            try
            {
                // The indexer matches "type" case-sensitively. A missing property yields null,
                // which falls to the default case and throws FormatException.
                target = GetTypeFromDiscriminatorValue((string)jObject["type"]);
            }
            catch (FormatException)
            {
                target = GetTypeFromDiscriminatorValue((string)jObject["type"]);
            }

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        protected Annotation GetTypeFromDiscriminatorValue(string annotationType)
        {
            Annotation result;

            switch (annotationType)
            {
                case "TextAnnotation":
                    result = new TextAnnotation();
                    break;
                case "LeaderAnnotation":
                    result = new LeaderAnnotation();
                    break;
                default:
                    // Only the exact strings "TextAnnotation" and "LeaderAnnotation" are accepted.
                    throw new FormatException($"The value '{annotationType}' is not a valid type discriminator value for type '{"Annotation"}'");
            }

            return result;
        }
    }
}
