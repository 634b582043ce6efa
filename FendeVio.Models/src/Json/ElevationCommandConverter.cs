/*
 * Reads polymorphic ElevationCommand objects from JSON. ReadJson returns null for a JSON null.
 * Otherwise it loads the object, maps its "commandName" string to a new instance of one of fifteen
 * command classes, and has the serializer populate that instance from the same object. Writing is
 * left to default serialization because CanWrite is false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using FendeVio.Models.Commands;

namespace FendeVio.Models.Json;

public class ElevationCommandConverter : JsonConverter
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
        return typeof(ElevationCommand).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Load JObject from stream
        JObject jObject = JObject.Load(reader);

        // Create target object based on JObject
        ElevationCommand target;

        try
        {
            // The "commandName" lookup is case-sensitive. A missing property reads as null and
            // reaches the default case.
            target = GetTypeFromDiscriminatorValue((string)jObject["commandName"]);
        }
        catch (FormatException)
        {
            target = GetTypeFromDiscriminatorValue((string)jObject["commandName"]);
        }

        // Populate the object properties
        serializer.Populate(jObject.CreateReader(), target);

        return target;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Each call returns a new, empty instance, so no instance is shared between reads.
    /// </summary>
    protected ElevationCommand GetTypeFromDiscriminatorValue(string commandName)
    {

        // Each case label comes from nameof, so the JSON value must equal the class name exactly,
        // e.g. "GlassCommand". Renaming a command class changes which string it is read from.
        switch (commandName)
        {
            case nameof(BulkheadCommand):
                return new BulkheadCommand();
            case nameof(HorizontalCommand):
                return new HorizontalCommand();
            case nameof(SpacedHorizontalCommand):
                return new SpacedHorizontalCommand();
            case nameof(ExcludeCommand):
                return new ExcludeCommand();
            case nameof(FixedWidthCommand):
                return new FixedWidthCommand();
            case nameof(GlassCommand):
                return new GlassCommand();
            case nameof(MergeCommand):
                return new MergeCommand();
            case nameof(PanelHeightCommand):
                return new PanelHeightCommand();
            case nameof(SpliceCommand):
                return new SpliceCommand();
            case nameof(StopAdapterCommand):
                return new StopAdapterCommand();
            case nameof(UpdateAssemblyCommand):
                return new UpdateAssemblyCommand();
            case nameof(EntranceCommand):
                return new EntranceCommand();
            case nameof(NewRakeCommand):
                return new NewRakeCommand();
            case nameof(OperableWindowCommand):
                return new OperableWindowCommand();
            case nameof(ArchCommand):
                return new ArchCommand();
            default:
                // Unknown names, including null, throw a FormatException that names the bad value.
                throw new FormatException($"The value '{commandName}' is not a valid type discriminator value for type '{nameof(ElevationCommand)}'");
        }

    }
}
