/*
 * Declares the members a COM caller uses to work with a quote: settable account, site and job
 * values, read-only views of its line items, notes and expiration, and operations to add or remove
 * line items and notes and to check, commit, convert or invalidate quotes. Every operation reports
 * its outcome as a Quote.ReturnCode, with LastErrorDescription exposed alongside it.
 */
using System;

namespace OnlineQuotes_CALVOBEX
{
    /// <summary>
    /// Interface for utilization of Quote methods and properties via COM Interop.  See 
    /// <see cref="Quote"/> documentation for details.
    /// </summary>
    public interface IInteropQuote
    {
        string EnteredBy { get; }
        DateTime Expiration { get; }
        string QuoteNumber { get; }
        string[] QuoteNotes { get; }
        bool HasCustomItems { get; }
        string LastErrorDescription { get; }
        /// <summary>
        /// AccountNumber, SiteID and JobName are the only properties a caller can set; all others
        /// are read-only through this interface.
        /// </summary>
        string AccountNumber { get; set; }
        LineItem[] LineItems { get; }
        int SiteID { get; set; }
        string JobName { get; set; }

        /// <summary>
        /// These operations name a quote by number and take a SuppressErrors flag, while
        /// CommitQuote takes only the flag and no quote number.
        /// </summary>
        Quote.ReturnCode CheckQuoteStatus(string QuoteNumber, bool SuppressErrors);

        Quote.ReturnCode ConvertQuoteToOrder(string QuoteNumber, bool SuppressErrors);

        Quote.ReturnCode CommitQuote(bool SuppressErrors);

        Quote.ReturnCode InvalidateQuote(string QuoteNumber, bool SuppressErrors);

        /// <summary>
        /// The AddLineItem overloads differ only in optional extras: an AppLineNumber, one note or
        /// an array of notes, and an explicit Price with Total.
        /// </summary>
        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, int AppLineNumber);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, int AppLineNumber);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, int AppLineNumber);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, double Price, double Total);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, int AppLineNumber, double Price, double Total);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, double Price, double Total);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, int AppLineNumber, double Price, double Total);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, double Price, double Total);

        Quote.ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, int AppLineNumber, double Price, double Total);

        Quote.ReturnCode AddLineItem(LineItem NewItem);

        /// <summary>
        /// The bool parameter gives this overload a different signature from RemoveLineItem(int
        /// LineIndex), since two methods with a single int parameter could not both be declared.
        /// </summary>
        Quote.ReturnCode RemoveLineItem(int AppLineNumber, bool IsAppLineNumber);

        Quote.ReturnCode RemoveLineItem(string Product);

        Quote.ReturnCode RemoveLineItem(int LineIndex);

        Quote.ReturnCode RemoveLineItem(LineItem Line);

        Quote.ReturnCode ClearLineItems();

        Quote.ReturnCode AddNote(string Note);

        Quote.ReturnCode AddNote(string[] Notes);

        Quote.ReturnCode ClearNotes();
    }
}
