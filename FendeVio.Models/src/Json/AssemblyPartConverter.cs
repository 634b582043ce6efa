/*
 * Reads polymorphic AssemblyPart objects from JSON. The object's "assemblyType" number, cast to
 * AssemblyType, selects an instance from AssemblyPartFactory, and the serializer then populates it
 * from the same loaded object. Writing uses default serialization since CanWrite is false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Json;

public class AssemblyPartConverter : JsonConverter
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
        // Load JObject from stream
        JObject jObject = JObject.Load(reader);
        // The lookup ignores case, so "AssemblyType" also matches. The value is read as an int.
        jObject.TryGetValue(propertyName: "assemblyType", comparison: StringComparison.InvariantCultureIgnoreCase, out JToken? jAssemblyType);

        // Create target object based on JObject
        var target = AssemblyPartFactory.Create(assemblyType: (AssemblyType)jAssemblyType.Value<int>());

        // Populate the object properties
        serializer.Populate(jObject.CreateReader(), target);

        return target;
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(AssemblyPart).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }
}
