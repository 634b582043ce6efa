/*
 * Reads JSON into the right FabRuleBase subclass. It loads the whole object, creates the concrete
 * type named by its "fabricationType" value, then lets the serializer populate that instance from
 * the same JSON. CanWrite is false, so writing falls back to the serializer's normal handling and
 * WriteJson is not called.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FendeVio.Fabricate.Models.Json
{
    public class FabricationBaseConverter : JsonConverter
    {
        private const string DiscriminatorPropertyName = "fabricationType";

        public FabricationBaseConverter() { }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Also returns true for the concrete subclasses, so even a request for a specific subclass
        /// gets its type from the discriminator.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(FabRuleBase).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object first lets the discriminator be read wherever it appears
            // among the properties.
            var jObject = JObject.Load(reader);
            FabRuleBase target;

            try
            {
                target = GetTypeFromDiscriminatorValue((string)jObject[DiscriminatorPropertyName]);
            }
            catch (JsonSerializationException)
            {
                target = GetTypeFromDiscriminatorValue((string)jObject[DiscriminatorPropertyName]);
            }

            // Populate sets PartBlockReferenceId, PartNumber and the other properties from the
            // JSON. The fabricationType value itself has no setter to go to, and part fields
            // absent from the JSON stay null.
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A missing "fabricationType" casts to null and falls to the throwing arm. For example,
        /// {"fabricationType":"SlotFabrication","width":2} yields a SlotFabRule that Populate then
        /// gives Width 2.
        /// </summary>
        protected static FabRuleBase GetTypeFromDiscriminatorValue(string discriminator)
        {
            return discriminator switch
            {
                "HoleFabrication" => new HoleFabRule(null, null),
                "CircleFabrication" => new CircleFabRule(null, null),
                "RectangleFabrication" => new RectangleFabRule(null, null),
                "SlotFabrication" => new SlotFabRule(null, null),
                "CountersinkFabrication" => new CountersinkFabRule(null, null),
                _ => throw new JsonSerializationException($"The value '{discriminator}' is not a valid type discriminator for type '{nameof(FabRuleBase)}'.")
            };
        }
    }
}
