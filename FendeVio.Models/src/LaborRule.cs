/*
 * Describes one labor rule by its label, category, application and optional minutes, with a
 * DeepCopy that rebuilds the rule through the constructor.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendeVio.Models;

[BsonIgnoreExtraElements]
public class LaborRule
{
    public LaborRule(string label, LaborCategory category, LaborApplication application, double? minutes)
    {
        Label = label;
        Category = category;
        Application = application;
        Minutes = minutes;
    }

    public string Label { get; set; }
    public LaborApplication Application { get; set; }

    /// <summary>
    /// Category is written by name in both JSON and BSON, so renaming an enum member changes what
    /// is stored and stops old values from reading back.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [BsonRepresentation(BsonType.String)]
    public LaborCategory Category { get; set; }

    public double? Minutes { get; set; }

    public LaborRule DeepCopy()
    {
        return new LaborRule(Label, Category, Application, Minutes);
    }
}
