using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OnlineQuotes_CALVOBEX
{
	/// <summary>
	/// One line of a <see cref="Quote"/>: a product, its quantity and description, the caller's own
	/// line number and any notes. Price, IsCustom and HasCalculatedPrice come back from the ordering
	/// service when the quote is committed, unless the caller supplied a price.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class LineItem : IInteropLineItem
	{
		/// <summary>
		/// The same codes the ordering service uses for a line (commitquote.ReturnCode).
		/// </summary>
		public enum ReturnCode
		{
			liOK,
			liInvalidQuantity,
			liAddNoteFailure,
			liClearNoteFailure
		}

		private string m_Product = "";
		private int m_Quantity;
		private string m_Description = "";
		private List<string> m_Notes = new List<string>();
		private int m_AppLineNumber;
		private ReturnCode m_LastError = ReturnCode.liOK;
		private string m_LastErrorDescription = "";

		internal double m_Price;
		internal double m_Total;
		internal bool m_IsCustom;
		internal bool m_HasCalculatedPrice;

		public LineItem()
		{
		}

		public string Product { get { return m_Product; } }
		public int Quantity { get { return m_Quantity; } }
		public string Description { get { return m_Description; } }
		public string[] Notes { get { return m_Notes.ToArray(); } }
		public bool IsCustom { get { return m_IsCustom; } }
		public double Price { get { return m_Price; } }
		public ReturnCode LastError { get { return m_LastError; } }
		public string LastErrorDescription { get { return m_LastErrorDescription; } }
		public int AppLineNumber { get { return m_AppLineNumber; } }
		public bool HasCalculatedPrice { get { return m_HasCalculatedPrice; } }

		public ReturnCode Initialize(string Product, int Quantity, string Description)
		{
			return Initialize(Product, Quantity, Description, 0);
		}

		public ReturnCode Initialize(string Product, int Quantity, string Description, int AppLineNumber)
		{
			if (Quantity <= 0)
			{
				return setError(ReturnCode.liInvalidQuantity, "The quantity of " + Product + " must be greater than zero.");
			}

			m_Product = (Product == null) ? "" : Product.Trim();
			m_Quantity = Quantity;
			m_Description = (Description == null) ? "" : Description.Trim();
			m_AppLineNumber = AppLineNumber;
			return setError(ReturnCode.liOK, "");
		}

		public ReturnCode AddNote(string Note)
		{
			if (Note == null)
			{
				return setError(ReturnCode.liAddNoteFailure, "A line note cannot be empty.");
			}
			m_Notes.Add(Note);
			return ReturnCode.liOK;
		}

		public ReturnCode AddNote(string[] Notes)
		{
			if (Notes == null)
			{
				return setError(ReturnCode.liAddNoteFailure, "No line notes were given.");
			}
			foreach (string note in Notes)
			{
				if (AddNote(note) != ReturnCode.liOK)
				{
					return m_LastError;
				}
			}
			return ReturnCode.liOK;
		}

		public ReturnCode ClearNotes()
		{
			m_Notes.Clear();
			return ReturnCode.liOK;
		}

		/// <summary>
		/// Supplies the price and total instead of leaving them to the ordering service.
		/// </summary>
		internal void SetPrice(double Price, double Total)
		{
			m_Price = Price;
			m_Total = Total;
			m_HasCalculatedPrice = true;
		}

		/// <summary>
		/// The line as the ordering service receives it.
		/// </summary>
		internal commitquote.LineItem ToServiceLine()
		{
			commitquote.LineItem line = new commitquote.LineItem();
			line.AppLineNumber = m_AppLineNumber;
			line.Product = m_Product;
			line.Quantity = m_Quantity;
			line.Description = m_Description;
			line.Notes = m_Notes.ToArray();
			line.Price = m_Price;
			line.Total = m_Total;
			line.HasCalculatedPrice = m_HasCalculatedPrice;
			line.IsCustom = m_IsCustom;
			line.LastError = (commitquote.ReturnCode)m_LastError;
			return line;
		}

		/// <summary>
		/// A line as the ordering service returns it (after a commit or a status check).
		/// </summary>
		internal static LineItem FromServiceLine(commitquote.LineItem line)
		{
			LineItem item = new LineItem();
			item.m_Product = line.Product ?? "";
			item.m_Quantity = line.Quantity;
			item.m_Description = line.Description ?? "";
			item.m_AppLineNumber = line.AppLineNumber;
			if (line.Notes != null) item.m_Notes.AddRange(line.Notes);
			item.m_Price = line.Price;
			item.m_Total = line.Total;
			item.m_IsCustom = line.IsCustom;
			item.m_HasCalculatedPrice = line.HasCalculatedPrice;
			item.m_LastError = (ReturnCode)line.LastError;
			return item;
		}

		private ReturnCode setError(ReturnCode code, string description)
		{
			m_LastError = code;
			m_LastErrorDescription = description;
			return code;
		}
	}
}
