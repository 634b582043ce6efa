/*
 * Holds three boolean job options on the MongoModel base.
 */
namespace FendeVio.Models;

public class JobSettings : MongoModel
{
    public bool UseUnitPricing { get; set; }
    public bool AutoSpliceAtLength { get; set; }
    public bool DoNotAskAgainAutoSplice { get; set; }
}
