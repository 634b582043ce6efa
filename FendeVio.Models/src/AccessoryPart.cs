/*
 * Describes one accessory part by part number and type name; the constructor sets Quantity to 1
 * until a caller changes it.
 */
using Newtonsoft.Json;

namespace FendeVio.Models;

public class AccessoryPart
{
    public AccessoryPart(string partNumber, string partTypeName)
    {
        this.Quantity = 1;
        PartNumber = partNumber;
        PartTypeName = partTypeName;
    }

    public string PartNumber { get; set; }

    public int Quantity { get; set; }

    public string PartTypeName { get; set; }
}
