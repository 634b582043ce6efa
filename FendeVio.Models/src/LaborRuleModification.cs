/*
 * Records a change to a labor rule, with the same label, category and application as LaborRule,
 * minutes that cannot be null, and a line-item state.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeVio.Models;

[BsonIgnoreExtraElements]
public class LaborRuleModification : MongoModel
{
    public LaborRuleModification(string label, LaborCategory category, LaborApplication application, double minutes, LaborLineItemState state)
    {
        Label = label;
        Category = category;
        Application = application;
        Minutes = minutes;
        State = state;
    }

    public string Label { get; set; }
    public LaborApplication Application { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    [BsonRepresentation(BsonType.String)]
    public LaborCategory Category { get; set; }

    /// <summary>
    /// A stored null or any numeric BSON type reads back as a double, and a null becomes 0.
    /// </summary>
    [BsonSerializer(typeof(NullableNumberAsZeroBsonSerializer))]
    public double Minutes { get; set; }

    /// <summary>
    /// Documents that have no State element deserialize with the state set to Added.
    /// </summary>
    [BsonDefaultValue(LaborLineItemState.Added)]
    public LaborLineItemState State { get; set; }

    public LaborRuleModification DeepCopy()
    {
        return new LaborRuleModification(Label, Category, Application, Minutes, State);
    }
}
