/*
 * Reads polymorphic AssemblyBase objects from JSON. It loads the whole object, takes its "type"
 * property as an AssemblyType number and asks AssemblyFactory for the matching instance. The
 * serializer then fills that instance from the same object. A JSON null gives null, and writing
 * falls back to default serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using FendeVio.Models.Assemblies;

namespace FendeVio.Models.Json;

public class AssemblyBaseConverter : JsonConverter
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
        JToken jType;
        // The name match ignores case, so "Type" also works. The value must be a JSON number,
        // since it is read as an int and cast to the enum.
        if (jObject.TryGetValue(propertyName: "type", comparison: StringComparison.OrdinalIgnoreCase, out jType))
        {
            // Create target object based on JObject
            // A door leaf's list asks for DoorLeafAssembly, whatever the member's type.
            var target = AssemblyFactory.Create(type: (AssemblyType)jType.Value<int>(), doorLeaf: typeof(DoorLeafAssembly).IsAssignableFrom(objectType));

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        // An object with no "type" property ends here.
        throw new JsonReaderException();
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(AssemblyBase).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }
}
