/*
 * Extends a glass cut dimension with an arch radius and a separately kept original radius.
 */
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using MongoDB.Bson;

namespace FendeVio.Models;

public class ArchDimension : GlassCutDimension
{
    public double Radius { get; set; }

    public double OriginalRadius { get; set; }
}
