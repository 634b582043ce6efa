namespace FendeVio.Models
{
    public enum LaborLineItemState
    {
        /// <summary>
        /// Unmodified is value zero, so a default-initialized state reads as Unmodified.
        /// </summary>
        Unmodified,  // Unmodified line item pulled from the database.
        Modified,    // Modified line item with a changed quantity.
        Added,       // Newly added line item (regardless of quantity).
        Excluded     // User has excluded the line item.
    }
}
