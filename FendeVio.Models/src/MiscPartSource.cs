namespace FendeVio.Models
{
    /// <summary>
    /// Where a misc part line came from: generated from the elevations, or added by the user, an
    /// adjustment, inventory or a product.
    /// </summary>
    public enum MiscPartSource
    {
        Generated,
        UserAdded,
        Inventory,
    }
}
