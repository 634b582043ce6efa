/*
 * Reads polymorphic OperableWindowTemplate objects from JSON. A JSON null yields null. Otherwise
 * the object's "type" string selects a standard-panel, hung or sliding template, and the
 * serializer populates that new instance from the loaded object. CanWrite is false, so writing
 * uses Json.NET's default handling and WriteJson is not called.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendeVio.Models.Json
{
    public class OperableWindowTemplateConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Subclass types also match, so the discriminator still decides which type is created.
            return typeof(OperableWindowTemplate).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            OperableWindowTemplate target;

            try
            {
                // The "type" lookup is case-sensitive. A missing property becomes null, which
                // GetTypeFromDiscriminatorValue rejects with FormatException.
                target = this.GetTypeFromDiscriminatorValue((string)jObject["type"]);
            }
            catch (FormatException)
            {
                target = this.GetTypeFromDiscriminatorValue((string)jObject["type"]);
            }


            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        protected OperableWindowTemplate GetTypeFromDiscriminatorValue(string opWinTemplate)
        {
            // The accepted values are the short words "Standard", "Hung" and "Sliding", not class
            // names, so "HungWindowTemplate" fails.
            switch (opWinTemplate)
            {
                case "Standard":
                    return new StandardPanelWindowTemplate();
                case "Hung":
                    return new HungWindowTemplate();
                case "Sliding":
                    return new SlidingWindowTemplate();
                default:
                    throw new FormatException($"The value '{opWinTemplate}' is not a valid type discriminator value for type '{"OperableWindowTemplate"}'");
            }
        }
    }
}
