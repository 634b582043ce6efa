/*
 * Reads polymorphic fabrication JSON by loading each object, choosing a concrete FabricationBase
 * subtype from its "fabricationType" string, and then letting the serializer fill that instance
 * from the same object. CanWrite is false, so Newtonsoft serializes these types with its default
 * behaviour.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendeVio.Fabricate.Models.Json;

public class FabricationBaseConverter : JsonConverter
{
    private const string DiscriminatorPropertyName = "fabricationType";

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        return typeof(FabricationBase).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var jObject = JObject.Load(reader);

        FabricationBase target;
        try
        {
            target = GetTypeFromDiscriminatorValue((string?)jObject[DiscriminatorPropertyName]);
        }
        catch (JsonSerializationException)
        {
            target = GetTypeFromDiscriminatorValue((string?)jObject[DiscriminatorPropertyName]);
        }

        // The original reader was used up by JObject.Load, so a fresh reader over the loaded
        // object feeds Populate.
        serializer.Populate(jObject.CreateReader(), target);

        return target;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    protected static FabricationBase GetTypeFromDiscriminatorValue(string? discriminator)
    {
        // The match is an exact, case-sensitive class name. "SlotFabrication" yields a
        // SlotFabrication, while "slotFabrication", a null value or a missing discriminator throws
        // a JsonSerializationException.
        return discriminator switch
        {
            nameof(HoleFabrication) => new HoleFabrication(),
            nameof(CircleFabrication) => new CircleFabrication(),
            nameof(RectangleFabrication) => new RectangleFabrication(),
            nameof(SlotFabrication) => new SlotFabrication(),
            nameof(CountersinkFabrication) => new CountersinkFabrication(),
            _ => throw new JsonSerializationException($"The value '{discriminator}' is not a valid type discriminator for type '{nameof(FabricationBase)}'."),
        };
    }
}
