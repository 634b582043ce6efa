using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;

namespace FendeVio.Models;

/// <summary>
/// A fully-priced glass row inside a JobExport. Like
/// <see cref="JobExportFinalPart"/>, everything the quote render needs is
/// pre-computed. The <see cref="Contour"/> field is excluded from the
/// persisted document and omitted from JSON when null.
/// </summary>
[BsonIgnoreExtraElements]
public class JobExportFinalGlass
{
    public string ProductId { get; set; } = "";
    public int Quantity { get; set; }
    /// <summary>
    /// Label, supplier and color have no default and may be null. The other strings start empty.
    /// </summary>
    public string ProductLabel { get; set; }
    public double Thickness { get; set; }
    public int NumberOfPanes { get; set; }
    public double GlassMaterialThickness { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double BlockWidth { get; set; }
    public double BlockHeight { get; set; }
    public double Area { get; set; }
    public double BlockArea { get; set; }
    public double MinimumBlockArea { get; set; }
    public bool IsRectangular { get; set; }
    public decimal PricePerSquareUnit { get; set; }
    public decimal BlockPrice { get; set; }
    public decimal TotalPriceByBlock { get; set; }
    public string Supplier { get; set; }
    public string Description { get; set; } = "";
    public string Color { get; set; }
    /// <summary>
    /// The contour is never written to BSON, so a row read back from the database always has a null
    /// Contour. JSON leaves the property out while it is null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    [BsonIgnore]
    public string Contour { get; set; }
    public string Type { get; set; } = "";
}
