namespace OnlineQuotes_CALVOBEX
{
    /// <summary>
    /// Interface for utilization of LineItem methods and properties via COM Interop.  See 
    /// <see cref="LineItem"/> documentation for details.
    /// </summary>
    public interface IInteropLineItem
    {
        string Product { get; }
        int Quantity { get; }
        string Description { get; }
        string[] Notes { get; }
        bool IsCustom { get; }
        double Price { get; }
        LineItem.ReturnCode LastError
        {
            get;
        }
        string LastErrorDescription { get; }
        int AppLineNumber { get; }
        bool HasCalculatedPrice { get; }

        /// <summary>
        /// Starts a line from a product, quantity and description; failure is reported through the
        /// returned code and LastError.
        /// </summary>
        LineItem.ReturnCode Initialize(string Product, int Quantity, string Description);

        /// <summary>
        /// Same as the three-argument form, but also records the caller's own AppLineNumber for
        /// later lookup and removal.
        /// </summary>
        LineItem.ReturnCode Initialize(string Product, int Quantity, string Description, int AppLineNumber);

        LineItem.ReturnCode AddNote(string Note);

        /// <summary>
        /// Adds each string of the array as a note on this line.
        /// </summary>
        LineItem.ReturnCode AddNote(string[] Notes);

        LineItem.ReturnCode ClearNotes();
    }
}
