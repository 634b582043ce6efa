using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace FendeVio.Models;

/// <summary>
/// Reads a job's report header mapping whatever shape it was stored in: null, one mapping document,
/// or a list of mappings (the first is taken). A value that does not read as a mapping gives null,
/// and the job then falls back to the default mapping. Writes the mapping as a document.
/// </summary>
public sealed class TolerantReportHeaderMappingBsonSerializer : SerializerBase<ReportHeaderMapping>
{
    public override ReportHeaderMapping Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
    {
        var reader = context.Reader;
        switch (reader.GetCurrentBsonType())
        {
            case BsonType.Null:
                reader.ReadNull();
                return null;
            case BsonType.Document:
                return FromDocument(BsonDocumentSerializer.Instance.Deserialize(context));
            case BsonType.Array:
                var array = BsonArraySerializer.Instance.Deserialize(context);
                var first = array.FirstOrDefault(v => v.IsBsonDocument);
                return first == null ? null : FromDocument(first.AsBsonDocument);
            default:
                reader.SkipValue();
                return null;
        }
    }

    public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, ReportHeaderMapping value)
    {
        if (value == null)
        {
            context.Writer.WriteNull();
            return;
        }

        BsonSerializer.Serialize(context.Writer, value);
    }

    private static ReportHeaderMapping FromDocument(BsonDocument document)
    {
        try
        {
            return BsonSerializer.Deserialize<ReportHeaderMapping>(document);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
