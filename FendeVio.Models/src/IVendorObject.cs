namespace FendeVio.Models
{
    /// <summary>
    /// A stored object that belongs to a vendor's dataset: its id, the dataset and the vendor that own it.
    /// </summary>
    public interface IVendorObject
    {
        string Id { get; set; }

        string DatasetId { get; set; }

        string VendorId { get; set; }
    }
}
