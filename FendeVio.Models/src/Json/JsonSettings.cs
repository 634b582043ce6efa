/*
 * Builds the Newtonsoft.Json settings used for this model's JSON. It registers the custom
 * converters for the polymorphic types, resource names and fabrication data, and it uses
 * camel-case property names.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using FendeVio.Fabricate.Models.Json;

namespace FendeVio.Models.Json
{
    public static class JsonSettings
    {
        /// <summary>
        /// Each call returns a new settings object with its own converter instances.
        /// </summary>
        public static JsonSerializerSettings CreateJsonSettings()
        {
            // Camel casing turns a property such as TargetTeamId into "targetTeamId" in written
            // JSON.
            JsonSerializerSettings jSettings = new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new ElevationCommandConverter(),
                    new AssemblyPartConverter(),
                    new AssemblyBaseConverter(),
                    new OperableWindowTemplateConverter(),
                    new AnnotationConverter(),
                    new FendeVioResourceNameConverter(),
                    new GlassProductLayerConverter(),
                    new FabricationBaseConverter()
                },
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };
            return jSettings;
        }
    }
}
