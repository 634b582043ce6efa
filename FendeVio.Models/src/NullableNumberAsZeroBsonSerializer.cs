/*
 * Reads a double field from BSON when the stored value may be null or any numeric type, and always
 * writes the value back as a BSON double. A null reads as 0, so a stored null becomes 0.0 the next
 * time the object is saved.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace FendeVio.Models;

public sealed class NullableNumberAsZeroBsonSerializer : SerializerBase<double>
{
    public override double Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
    {
        var type = context.Reader.GetCurrentBsonType();

        double dbl;
        switch (type)
        {
            case BsonType.Null:
                // The null marker must still be consumed from the reader, or the next element
                // would be read from the wrong position.
                dbl = ReadNullAndReturnZero(context);
                break;
            case BsonType.Double:
                dbl = context.Reader.ReadDouble();
                break;
            case BsonType.Int32:
                dbl = context.Reader.ReadInt32();
                break;
            case BsonType.Int64:
                dbl = context.Reader.ReadInt64();
                break;
            case BsonType.Decimal128:
                dbl = (double) context.Reader.ReadDecimal128();
                break;
            default:
                // Any other BSON type, such as a string or a boolean, throws a FormatException
                // here.
                throw new FormatException($"Cannot deserialize a double from BsonType '{type}'.");
        }

        return dbl;
    }

    public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, double value)
    {
        context.Writer.WriteDouble(value);
    }

    private static double ReadNullAndReturnZero(BsonDeserializationContext context)
    {
        context.Reader.ReadNull();
        return 0;
    }
}
