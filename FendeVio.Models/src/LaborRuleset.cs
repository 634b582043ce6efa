/*
 * Models a named labor ruleset stored through the MongoDB driver, whose two ids are ObjectIds in
 * storage but strings in code, and which can copy itself rule by rule.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace FendeVio.Models;

[BsonIgnoreExtraElements]
public class LaborRuleset
{
    [BsonConstructor]
    public LaborRuleset(string id, string datasetId, string name)
    {
        Id = id;
        DatasetId = datasetId;
        Name = name;
    }

    [BsonRepresentation(BsonType.ObjectId)]
    public string Id { get; set; }

    [BsonRepresentation(BsonType.ObjectId)]
    public string DatasetId { get; set; }

    public bool IsMetric { get; set; }
    public string Name { get; set; }
    public IEnumerable<LaborRule> LineItems { get; set; } = new List<LaborRule>();

    /// <summary>
    /// The rules go into a fresh list, so adding or removing rules on the copy leaves the
    /// original's collection untouched.
    /// </summary>
    public LaborRuleset DeepCopy()
    {
        return new LaborRuleset(Id, DatasetId, Name)
        {
            IsMetric = IsMetric,
            LineItems = LineItems.Select(x => x.DeepCopy()).ToList()
        };
    }
}
