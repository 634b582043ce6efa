/*
 * Holds three boolean job option flags on top of the MongoModel base type.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace FendeVio.Models;

public class JobSettings : MongoModel
{
    public bool UseUnitPricing { get; set; }
    public bool AutoSpliceAtLength { get; set; }
    public bool DoNotAskAgainAutoSplice { get; set; }

}
