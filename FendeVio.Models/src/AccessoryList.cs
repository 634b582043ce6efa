namespace FendeVio.Models;

/// <summary>
/// Holds a typed list of accessory rows attached to an elevation. Each row references a
/// catalog part by its part number and part type name.
/// </summary>
public class AccessoryList
{
    /// <summary>
    /// Starts with an empty part list so rows can be added without a null check.
    /// </summary>
    public AccessoryList()
    {
        AccessoryParts = new List<AccessoryPart>();
    }

    public AccessoryType Type { get; set; }
    public List<AccessoryPart> AccessoryParts { get; set; }
}

/// <summary>
/// A single accessory row on an elevation: a catalog part reference (PartNumber) plus how
/// many of that part the piece needs.
/// </summary>
public class AccessoryPart
{
    /// <summary>
    /// New rows default to a quantity of one.
    /// </summary>
    public AccessoryPart(string partNumber, string partTypeName)
    {
        Quantity = 1;
        PartNumber = partNumber;
        PartTypeName = partTypeName;
    }

    public string PartNumber { get; set; }
    public int Quantity { get; set; }

    /// <summary>
    /// The catalog part's type name at the time this row was added.
    /// </summary>
    public string PartTypeName { get; set; }
}
