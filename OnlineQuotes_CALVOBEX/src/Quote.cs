/*
 * Holds a quote on the client side and drives the ordering web service for it. Lines and notes are
 * gathered in lists; CommitQuote sends them, and on success load replaces all local state with
 * what the service returned. CheckQuoteStatus, InvalidateQuote and ConvertQuoteToOrder fetch or
 * change a quote by number and reload it the same way. Every public method returns a ReturnCode
 * and leaves LastErrorDescription empty on success or set to the failure's text; fail also shows a
 * message box unless SuppressErrors is set. Each service call builds a fresh client whose address
 * is chosen from the environment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OnlineQuotes_CALVOBEX
{
	/// <summary>
	/// A quote for the ordering service: the caller adds lines and notes, commits the quote (the
	/// service prices it and gives it a number), checks its status, invalidates it or converts it
	/// to an order (the shipping and, for card payment, the credit-card dialogs are shown).
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class Quote : IInteropQuote
	{
		/// <summary>
		/// SUCCESS is 0 and each failure has its own nonzero value. The code below never returns
		/// UNKNOWN_ERROR, and QUOTE_CANCELLED and QUOTE_EXPIRED come only from CheckQuoteStatus and
		/// the methods that call it.
		/// </summary>
		public enum ReturnCode
		{
			WBP_OQ_UNKNOWN_ERROR = -1,
			WBP_OQ_SUCCESS = 0,
			WBP_OQ_INVALID_ACCOUNT = 1,
			WBP_OQ_USER_CANCELLED = 2,
			WBP_OQ_INVALID_LINE_ITEM = 3,
			WBP_OQ_LINE_ITEM_NOT_FOUND = 4,
			WBP_OQ_NO_LINE_ITEMS = 5,
			WBP_OQ_NOTE_FAILURE = 6,
			WBP_OQ_QUOTE_NOT_FOUND = 7,
			WBP_OQ_QUOTE_EXPIRED = 8,
			WBP_OQ_QUOTE_CANCELLED = 9,
			WBP_OQ_SERVER_ERROR = 10
		}

		/// <summary>
		/// The site ID for which ensureAccount asks the user for a missing account. Any other site,
		/// including the 0 of an unset SiteID, fails instead.
		/// </summary>
		private const int PELDAVEL_SITE_ID = 1;
		private const string ENTERED_BY = "CALVOBEX";
		private const string STATUS_CANCELLED = "Cancelled";

		// Same service addresses and override as ShipForm.
		private const string testOqEnvVar = "TEST_OQ";
		private const string commitQuoteUrlEnvVar = "CommitQuote_URL_CALVOBEX";
		private string TEST_URL = "https://www.dravinor.com/apps/secure/commitquotetest/commitquote.asmx";
		private string PROD_URL = "https://www.dravinor.com/apps/secure/commitquote8/commitquote.asmx";

		private List<LineItem> m_LineItems = new List<LineItem>();
		private List<string> m_Notes = new List<string>();
		/// <summary>
		/// Starts as ENTERED_BY and changes only when a loaded quote carries a non-empty EnteredBy.
		/// </summary>
		private string m_EnteredBy = ENTERED_BY;
		/// <summary>
		/// MinValue until a quote is loaded; CheckQuoteStatus compares the loaded value against the
		/// clock.
		/// </summary>
		private DateTime m_Expiration = DateTime.MinValue;
		private string m_QuoteNumber = "";
		private bool m_HasCustomItems;
		private string m_LastErrorDescription = "";
		private string m_AccountNumber = "";
		private string m_JobName = "";
		/// <summary>
		/// Defaults to 0 and is sent as is by CommitQuote; locally it matters only when the account
		/// number is empty.
		/// </summary>
		private int m_SiteID;

		/// <summary>
		/// The quote as the service last returned it (used by the credit-card dialog).
		/// </summary>
		internal commitquote.Quote m_ServiceQuote;

		public Quote()
		{
		}

		public string EnteredBy { get { return m_EnteredBy; } }
		public DateTime Expiration { get { return m_Expiration; } }
		public string QuoteNumber { get { return m_QuoteNumber; } }
		/// <summary>
		/// Each read returns a new array, so changing it leaves the quote's notes unchanged. The
		/// same holds for LineItems, though the LineItem objects in that array are the quote's own.
		/// </summary>
		public string[] QuoteNotes { get { return m_Notes.ToArray(); } }
		public bool HasCustomItems { get { return m_HasCustomItems; } }
		public string LastErrorDescription { get { return m_LastErrorDescription; } }
		/// <summary>
		/// Trimmed on set, so an account of only spaces becomes empty and ensureAccount treats it
		/// as missing.
		/// </summary>
		public string AccountNumber { get { return m_AccountNumber; } set { m_AccountNumber = (value == null) ? "" : value.Trim(); } }
		public LineItem[] LineItems { get { return m_LineItems.ToArray(); } }
		public int SiteID { get { return m_SiteID; } set { m_SiteID = value; } }
		public string JobName { get { return m_JobName; } set { m_JobName = (value == null) ? "" : value; } }

		#region service calls

		public ReturnCode CommitQuote()
		{
			return CommitQuote(false);
		}

		/// <summary>
		/// Checks run in order: lines, then account, then the service call. The account check may
		/// show the account dialog even when SuppressErrors is set. On success load replaces the
		/// lines, notes and flags with the service's copy, so the lines added locally are swapped
		/// for the returned ones.
		/// </summary>
		public ReturnCode CommitQuote(bool SuppressErrors)
		{
			if (m_LineItems.Count == 0)
			{
				return fail(ReturnCode.WBP_OQ_NO_LINE_ITEMS, "The quote has no line items.", SuppressErrors);
			}

			ReturnCode rc = ensureAccount(SuppressErrors);
			if (rc != ReturnCode.WBP_OQ_SUCCESS)
			{
				return rc;
			}

			commitquote.Quote request = new commitquote.Quote();
			request.SiteID = m_SiteID;
			request.AccountNumber = m_AccountNumber;
			// The account number is also sent as the login name.
			request.LoginName = m_AccountNumber;
			request.EnteredBy = m_EnteredBy;
			request.JobName = m_JobName;
			// The application name goes into the request and again as the second argument of the
			// call.
			request.Application = applicationExe();
			request.Notes = m_Notes.ToArray();
			request.HasCustomItems = m_HasCustomItems;
			List<commitquote.LineItem> lines = new List<commitquote.LineItem>();
			foreach (LineItem item in m_LineItems)
			{
				lines.Add(item.ToServiceLine());
			}
			request.LineItems = lines.ToArray();

			commitquote.Quote result;
			try
			{
				result = newService().ProcessCalvobexQuote(request, applicationExe(), 0);
			}
			catch (Exception ex)
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, "The quote could not be sent: " + ex.Message, SuppressErrors);
			}

			if (result == null)
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, "The ordering service returned no quote.", SuppressErrors);
			}
			// A reply can carry an error text instead of throwing. Any non-empty text fails the
			// commit before load runs, so the local lines stay as they were.
			if (!string.IsNullOrEmpty(result.LastErrorDescription))
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, result.LastErrorDescription, SuppressErrors);
			}

			load(result);
			return succeed();
		}

		/// <summary>
		/// QuoteNumber only selects the quote that fetch reads; after success this instance holds
		/// that quote, and later calls act on it. Cancellation is checked before expiry, so a
		/// cancelled quote that is also out of date reports QUOTE_CANCELLED.
		/// </summary>
		public ReturnCode CheckQuoteStatus(string QuoteNumber, bool SuppressErrors)
		{
			ReturnCode rc = fetch(QuoteNumber, SuppressErrors);
			if (rc != ReturnCode.WBP_OQ_SUCCESS)
			{
				return rc;
			}

			if (m_ServiceQuote.Status == STATUS_CANCELLED)
			{
				return fail(ReturnCode.WBP_OQ_QUOTE_CANCELLED, "Quote " + m_QuoteNumber + " has been cancelled.", SuppressErrors);
			}
			// Compared in local time: an Expiration of 10:00 today checked at 10:01 reports the
			// quote as expired.
			if (m_Expiration < DateTime.Now)
			{
				return fail(ReturnCode.WBP_OQ_QUOTE_EXPIRED, "Quote " + m_QuoteNumber + " expired on " + m_Expiration.ToShortDateString() + ".", SuppressErrors);
			}
			return succeed();
		}

		/// <summary>
		/// Sends the current m_AccountNumber with the number, so an instance with no account sends
		/// an empty one. A null reply counts as not found, and on success the returned quote is
		/// loaded.
		/// </summary>
		public ReturnCode InvalidateQuote(string QuoteNumber, bool SuppressErrors)
		{
			commitquote.Quote result;
			try
			{
				result = newService().CancelQuote(QuoteNumber, m_AccountNumber, applicationExe());
			}
			catch (Exception ex)
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, "The quote could not be cancelled: " + ex.Message, SuppressErrors);
			}

			if (result == null)
			{
				return fail(ReturnCode.WBP_OQ_QUOTE_NOT_FOUND, "Quote " + QuoteNumber + " was not found.", SuppressErrors);
			}
			if (!string.IsNullOrEmpty(result.LastErrorDescription))
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, result.LastErrorDescription, SuppressErrors);
			}

			load(result);
			return succeed();
		}

		public ReturnCode ConvertQuoteToOrder(string QuoteNumber, bool SuppressErrors)
		{
			// The status check also loads the quote into m_ServiceQuote and m_QuoteNumber;
			// everything below reads those, not the QuoteNumber argument.
			ReturnCode rc = CheckQuoteStatus(QuoteNumber, SuppressErrors);
			if (rc != ReturnCode.WBP_OQ_SUCCESS)
			{
				return rc;
			}

			commitquote.CommitQuote service = newService();
			commitquote.Quote quote = m_ServiceQuote;

			// The dialog is given two addresses: the one stored on the quote and, when the service
			// has one, the account's default. A failure reading the account's address is ignored.
			ShipForm shipForm = new ShipForm(quote.IsInternalAccount, m_AccountNumber);
			shipForm.setShipInfo(ShipForm.InfoType.itQuote, quote.ShpName, quote.ContactName, quote.EmailAddress, quote.Address1,
				quote.Address2, quote.City, quote.State, quote.Zip, quote.ShipCode, quote.AccType);
			try
			{
				commitquote.ShipInfo account = service.getDefaultShipInfo(m_AccountNumber);
				if (account != null)
				{
					shipForm.setShipInfo(ShipForm.InfoType.itAccount, account.Name1, account.Contact, account.EmailAddress, account.Address1,
						account.Address2, account.City, account.State, account.Zip, account.ShipVia, account.AccType);
				}
			}
			catch
			{
				// the account's address is only a prefill
			}
			// The quote's own address is preselected unless its first address line is empty; a
			// quote with no Address1 opens on the account's address.
			shipForm.selectShipInfo(string.IsNullOrEmpty(quote.Address1) ? ShipForm.InfoType.itAccount : ShipForm.InfoType.itQuote);
			// OK and Cancel set the status; a dialog closed any other way stays unknown.
			shipForm.m_Status = ShipForm.ReturnCode.sfUnknown;
			shipForm.ShowDialog();
			if (shipForm.m_Status != ShipForm.ReturnCode.sfOK)
			{
				return fail(ReturnCode.WBP_OQ_USER_CANCELLED, "The order was cancelled.", SuppressErrors);
			}

			CreditCardForm cardForm = null;
			// Only the account type CBC, as chosen in the ship dialog, asks for card details; any
			// other type sends empty card fields.
			if (shipForm.m_AccTypeCode == "CBC")
			{
				cardForm = new CreditCardForm(quote.IsInternalAccount, shipForm, quote);
				cardForm.m_CCStatus = CreditCardForm.ReturnCode.ccUnknown;
				cardForm.ShowDialog();
				if (cardForm.m_CCStatus != CreditCardForm.ReturnCode.ccOK)
				{
					return fail(ReturnCode.WBP_OQ_USER_CANCELLED, "The card payment was not completed.", SuppressErrors);
				}
			}

			commitquote.Order order;
			try
			{
				// Ship details come from the dialog's fields, not from the quote, so edits made in
				// the dialog are what is ordered. The loaded service quote is passed as well.
				order = service.ConvertQuoteToOrder(m_QuoteNumber, m_AccountNumber, shipForm.m_Name1, shipForm.m_Contact, shipForm.m_EmailAddress,
					shipForm.m_Address1, shipForm.m_Address2, shipForm.m_City, shipForm.m_State, shipForm.m_Zip, shipForm.m_PONumber,
					shipForm.m_ShipCode, shipForm.m_ShipMsg, shipForm.m_AccTypeCode, applicationExe(),
					cardForm == null ? "" : cardForm.m_CCNumber, cardForm == null ? "" : cardForm.m_CCType,
					cardForm == null ? "" : cardForm.m_CVV, cardForm == null ? "" : cardForm.m_BillingZip,
					cardForm == null ? "" : cardForm.m_ExpDateMonth, cardForm == null ? "" : cardForm.m_ExpDateYear,
					cardForm == null ? "" : cardForm.m_NameOnCC, quote, cardForm != null && cardForm.m_EN63);
			}
			catch (Exception ex)
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, "The order could not be sent: " + ex.Message, SuppressErrors);
			}

			// As with quotes, an error text in the reply fails the call. On success nothing is
			// reloaded, so the instance still holds the quote as it was fetched.
			if (order == null || !string.IsNullOrEmpty(order.ErrorDescription))
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, order == null ? "The ordering service returned no order." : order.ErrorDescription, SuppressErrors);
			}
			return succeed();
		}

		#endregion

		#region lines and notes

		/// <summary>
		/// Every overload goes through addLine. Those without a note pass null, those without Price
		/// and Total leave the line unpriced, and those without an AppLineNumber pass 0.
		/// </summary>
		public ReturnCode AddLineItem(string Product, int Quantity, string Description)
		{
			return addLine(Product, Quantity, Description, 0, null, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, int AppLineNumber)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, null, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote)
		{
			return addLine(Product, Quantity, Description, 0, new string[] { LineNote }, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, int AppLineNumber)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, new string[] { LineNote }, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes)
		{
			return addLine(Product, Quantity, Description, 0, LineNotes, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, int AppLineNumber)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, LineNotes, false, 0, 0);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, 0, null, true, Price, Total);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, int AppLineNumber, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, null, true, Price, Total);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, 0, new string[] { LineNote }, true, Price, Total);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string LineNote, int AppLineNumber, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, new string[] { LineNote }, true, Price, Total);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, 0, LineNotes, true, Price, Total);
		}

		public ReturnCode AddLineItem(string Product, int Quantity, string Description, string[] LineNotes, int AppLineNumber, double Price, double Total)
		{
			return addLine(Product, Quantity, Description, AppLineNumber, LineNotes, true, Price, Total);
		}

		/// <summary>
		/// Accepts only a line whose own LastError is OK and whose quantity is positive. This path
		/// sets LastErrorDescription directly and never shows a message box. Adding a custom line
		/// sets HasCustomItems, which stays set until a removal or a clear recomputes it.
		/// </summary>
		public ReturnCode AddLineItem(LineItem NewItem)
		{
			if (NewItem == null || NewItem.LastError != LineItem.ReturnCode.liOK || NewItem.Quantity <= 0)
			{
				m_LastErrorDescription = (NewItem == null) ? "No line item was given."
					: (NewItem.LastErrorDescription.Length > 0 ? NewItem.LastErrorDescription : "The line item has not been initialized.");
				return ReturnCode.WBP_OQ_INVALID_LINE_ITEM;
			}
			m_LineItems.Add(NewItem);
			m_HasCustomItems = m_HasCustomItems || NewItem.IsCustom;
			return succeed();
		}

		/// <summary>
		/// With IsAppLineNumber false the number is taken as a list index. With true, the first
		/// line with that AppLineNumber is removed, and no match reaches the null check as
		/// LINE_ITEM_NOT_FOUND. Removal by product likewise takes only the first match.
		/// </summary>
		public ReturnCode RemoveLineItem(int AppLineNumber, bool IsAppLineNumber)
		{
			if (!IsAppLineNumber)
			{
				return RemoveLineItem(AppLineNumber);
			}
			return RemoveLineItem(m_LineItems.Find(delegate(LineItem l) { return l.AppLineNumber == AppLineNumber; }));
		}

		public ReturnCode RemoveLineItem(string Product)
		{
			return RemoveLineItem(m_LineItems.Find(delegate(LineItem l) { return l.Product == Product; }));
		}

		public ReturnCode RemoveLineItem(int LineIndex)
		{
			if (LineIndex < 0 || LineIndex >= m_LineItems.Count)
			{
				m_LastErrorDescription = "There is no line item at position " + LineIndex + ".";
				return ReturnCode.WBP_OQ_LINE_ITEM_NOT_FOUND;
			}
			return RemoveLineItem(m_LineItems[LineIndex]);
		}

		/// <summary>
		/// Remove takes out the first line equal to Line. HasCustomItems is then recomputed from
		/// the remaining lines, so removing the only custom line clears it.
		/// </summary>
		public ReturnCode RemoveLineItem(LineItem Line)
		{
			if (Line == null || !m_LineItems.Remove(Line))
			{
				m_LastErrorDescription = "The line item is not on the quote.";
				return ReturnCode.WBP_OQ_LINE_ITEM_NOT_FOUND;
			}
			m_HasCustomItems = m_LineItems.Exists(delegate(LineItem l) { return l.IsCustom; });
			return succeed();
		}

		public ReturnCode ClearLineItems()
		{
			m_LineItems.Clear();
			m_HasCustomItems = false;
			return succeed();
		}

		/// <summary>
		/// Only null is refused; an empty string is stored as a note.
		/// </summary>
		public ReturnCode AddNote(string Note)
		{
			if (Note == null)
			{
				m_LastErrorDescription = "A quote note cannot be empty.";
				return ReturnCode.WBP_OQ_NOTE_FAILURE;
			}
			m_Notes.Add(Note);
			return succeed();
		}

		/// <summary>
		/// Notes are added one at a time, so a null entry stops the loop with the earlier notes
		/// already added. For example, a, null, b leaves a on the quote and returns NOTE_FAILURE.
		/// </summary>
		public ReturnCode AddNote(string[] Notes)
		{
			if (Notes == null)
			{
				m_LastErrorDescription = "No quote notes were given.";
				return ReturnCode.WBP_OQ_NOTE_FAILURE;
			}
			foreach (string note in Notes)
			{
				ReturnCode rc = AddNote(note);
				if (rc != ReturnCode.WBP_OQ_SUCCESS)
				{
					return rc;
				}
			}
			return succeed();
		}

		public ReturnCode ClearNotes()
		{
			m_Notes.Clear();
			return succeed();
		}

		#endregion

		#region helpers

		/// <summary>
		/// The line must initialize and accept its notes before it is priced. A failure copies the
		/// line's own error text and shows no message box. The finished line still has to pass
		/// AddLineItem's checks, including the positive quantity.
		/// </summary>
		private ReturnCode addLine(string Product, int Quantity, string Description, int AppLineNumber, string[] LineNotes,
			bool hasPrice, double Price, double Total)
		{
			LineItem item = new LineItem();
			if (item.Initialize(Product, Quantity, Description, AppLineNumber) != LineItem.ReturnCode.liOK
				|| (LineNotes != null && item.AddNote(LineNotes) != LineItem.ReturnCode.liOK))
			{
				m_LastErrorDescription = item.LastErrorDescription;
				return ReturnCode.WBP_OQ_INVALID_LINE_ITEM;
			}
			if (hasPrice)
			{
				item.SetPrice(Price, Total);
			}
			return AddLineItem(item);
		}

		/// <summary>
		/// A quote for the PELDAVEL site may be committed before the account is known: the user is
		/// asked for it.
		/// </summary>
		private ReturnCode ensureAccount(bool SuppressErrors)
		{
			// An account that is already set, by the property or by a loaded quote, is used
			// without asking.
			if (m_AccountNumber.Length > 0)
			{
				return ReturnCode.WBP_OQ_SUCCESS;
			}
			if (m_SiteID != PELDAVEL_SITE_ID)
			{
				return fail(ReturnCode.WBP_OQ_INVALID_ACCOUNT, "The quote has no account number.", SuppressErrors);
			}

			AccountForm form = new AccountForm();
			form.ShowDialog();
			if (form.m_Status != AccountForm.ReturnCode.afOK)
			{
				return fail(ReturnCode.WBP_OQ_USER_CANCELLED, "No account number was entered.", SuppressErrors);
			}
			// The entered number is stored without the trimming that the AccountNumber setter
			// applies.
			m_AccountNumber = form.m_AccountNumber;
			return ReturnCode.WBP_OQ_SUCCESS;
		}

		private ReturnCode fetch(string QuoteNumber, bool SuppressErrors)
		{
			commitquote.Quote result;
			try
			{
				result = newService().QuoteStatus(QuoteNumber, false);
			}
			catch (Exception ex)
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, "The quote status could not be read: " + ex.Message, SuppressErrors);
			}

			// A reply without a quote number counts as not found, and this is checked before the
			// error text, so such a reply reports QUOTE_NOT_FOUND even when it also carries an
			// error.
			if (result == null || string.IsNullOrEmpty(result.QuoteNumber))
			{
				return fail(ReturnCode.WBP_OQ_QUOTE_NOT_FOUND, "Quote " + QuoteNumber + " was not found.", SuppressErrors);
			}
			if (!string.IsNullOrEmpty(result.LastErrorDescription))
			{
				return fail(ReturnCode.WBP_OQ_SERVER_ERROR, result.LastErrorDescription, SuppressErrors);
			}

			load(result);
			return ReturnCode.WBP_OQ_SUCCESS;
		}

		/// <summary>
		/// Takes number, dates, lines and prices from the quote the service returned.
		/// </summary>
		private void load(commitquote.Quote result)
		{
			// State is replaced, not merged: notes and lines become the service's lists, or empty
			// ones when it sends none. EnteredBy, AccountNumber and JobName keep their local
			// values when the reply leaves them empty or null.
			m_ServiceQuote = result;
			m_QuoteNumber = result.QuoteNumber ?? "";
			m_Expiration = result.Expiration;
			if (!string.IsNullOrEmpty(result.EnteredBy)) m_EnteredBy = result.EnteredBy;
			if (!string.IsNullOrEmpty(result.AccountNumber)) m_AccountNumber = result.AccountNumber;
			if (result.JobName != null) m_JobName = result.JobName;
			m_Notes = new List<string>(result.Notes ?? new string[0]);
			m_HasCustomItems = result.HasCustomItems;
			m_LineItems = new List<LineItem>();
			foreach (commitquote.LineItem line in result.LineItems ?? new commitquote.LineItem[0])
			{
				m_LineItems.Add(LineItem.FromServiceLine(line));
			}
		}

		private commitquote.CommitQuote newService()
		{
			commitquote.CommitQuote service = new commitquote.CommitQuote();
			// The address is chosen on every call: CommitQuote_URL_CALVOBEX when it is set,
			// otherwise the test address when TEST_OQ is exactly "true" (case-sensitive),
			// otherwise the production address.
			string url = Environment.GetEnvironmentVariable(commitQuoteUrlEnvVar);
			if (!string.IsNullOrEmpty(url))
			{
				service.Url = url;
			}
			else if (Environment.GetEnvironmentVariable(testOqEnvVar) == "true")
			{
				service.Url = TEST_URL;
			}
			else
			{
				service.Url = PROD_URL;
			}
			return service;
		}

		private static string applicationExe()
		{
			// The AppDomain's friendly name, which for the default domain is the executable's file
			// name, is sent to the service with each call.
			return AppDomain.CurrentDomain.FriendlyName;
		}

		private ReturnCode succeed()
		{
			m_LastErrorDescription = "";
			return ReturnCode.WBP_OQ_SUCCESS;
		}

		/// <summary>
		/// Every failure of the service calls passes through here, so the text is stored even when
		/// no box is shown. The box is modal, so the return waits until the user closes it.
		/// </summary>
		private ReturnCode fail(ReturnCode code, string description, bool SuppressErrors)
		{
			m_LastErrorDescription = description;
			if (!SuppressErrors)
			{
				MessageBox.Show(description, "Online Quote", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			return code;
		}

		#endregion
	}
}
