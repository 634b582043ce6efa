/*
 * Stores supplier records as Contact entities in the Suppliers table, using the same ADO
 * connection pattern and base class helpers as the part service. Insert and Update build literal
 * SQL with every text value escaped by EscapedStringWithQuotes and demand exactly one affected
 * row; Insert then reads back the generated SupplierID. Update and DeleteOne locate the row by
 * company name rather than by id, so the name acts as the key for changes and removal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using FendeVio.Entities;

namespace FendeVio.Data.Services.MSAccess
{
	/// <summary>
	/// COM clients see this class only through IHardwareSupplierService; the Guid is its fixed
	/// CLSID.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("6D2AF98A-045E-47B7-A9A5-F0C36CFFE87F")]
	[ComDefaultInterface(typeof (IHardwareSupplierService))]
	public class HardwareSupplierService : AdoEntityServiceBase<Contact>, IHardwareSupplierService
	{
		/// <summary>
		/// Contact entities live in the Suppliers table. The sSupplier column holds
		/// Contact.Company, which is the column Update and DeleteOne use to find a row.
		/// </summary>
		private const string ContactsTableName = "Suppliers";

		private const string IdFieldName = "SupplierID";

		private const string CompanyFieldName = "sSupplier";

		private const string ContactFieldName = "sContact";

		private const string PhoneFieldName = "sPhone";

		private const string FaxFieldName = "sFax";

		private const string EmailFieldName = "sEmail";

		private const string Address1FieldName = "sAddress1";

		private const string Address2FieldName = "sAddress2";

		private const string Address3FieldName = "sAddress3";

		/// <summary>
		/// Takes the connection from the provider once. Insert and Update throw if it is null or
		/// closed when they run.
		/// </summary>
		public HardwareSupplierService(IHardwareConnectionProvider provider)
			: base(LogManager.GetLogger("ContactService"))
		{
			Connection = provider.Connection;
		}

		/// <summary>
		/// All eight text columns are written through the escaping helper. SupplierID is left out
		/// and assigned back to contact.Id from GetLastIdentity once the single-row check passes.
		/// </summary>
		public void Insert(Contact contact)
		{
			if(Connection == null || Connection.State == (int) ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(String.Format(InvalidConnectionErrorMessage, "Insert"));
			}

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("INSERT INTO ");
			sqlBuilder.Append(ContactsTableName);
			sqlBuilder.Append(" (");
			sqlBuilder.Append(CompanyFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(ContactFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(PhoneFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(FaxFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EmailFieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Address1FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Address2FieldName);
			sqlBuilder.Append(", ");
			sqlBuilder.Append(Address3FieldName);
			sqlBuilder.Append(") VALUES (");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Company));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.PrimaryContact));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Phone));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Fax));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Email));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address1));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address2));
			sqlBuilder.Append(", ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address3));
			sqlBuilder.Append(")");

			object recordsAffected;
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);
			if((int) recordsAffected != 1)
			{
				throw new Exception("Failed to insert contact into the database.");
			}
			contact.Id = GetLastIdentity();
		}

		/// <summary>
		/// Finds a supplier by SupplierID, an int placed into the WHERE clause unquoted.
		/// </summary>
		public Contact FindOne(int custId)
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [Suppliers] ";
			sqlBuilder += string.Format(@"WHERE [{0}] = {1}", IdFieldName, custId);

			return FindOneWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Returns every supplier row, unfiltered and unordered.
		/// </summary>
		public IEnumerable<Contact> Find()
		{
			var sqlBuilder = string.Empty;
			sqlBuilder += @"SELECT * FROM [Suppliers]";

			return FindManyWithQuery(sqlBuilder);
		}

		/// <summary>
		/// Id is unboxed with a direct cast and so must not be null. Every text column uses an
		/// as-cast, so a null column leaves the property null rather than empty.
		/// </summary>
		protected override Contact CreateEntityFromFields(ADODB.Fields fields)
		{
			return new Contact
					{
						Id = (int) fields[IdFieldName].Value,
						Company = fields[CompanyFieldName].Value as string,
						PrimaryContact = fields[ContactFieldName].Value as string,
						Phone = fields[PhoneFieldName].Value as string,
						Fax = fields[FaxFieldName].Value as string,
						Email = fields[EmailFieldName].Value as string,
						Address1 = fields[Address1FieldName].Value as string,
						Address2 = fields[Address2FieldName].Value as string,
						Address3 = fields[Address3FieldName].Value as string,
					};
		}

		/// <summary>
		/// companyBeforeChange must be the name currently stored, because the WHERE clause matches
		/// sSupplier on it. Passing the edited name after a rename matches no row and throws. When
		/// the name is unchanged, pass the same value as contact.Company.
		/// </summary>
		public void Update(Contact contact, string companyBeforeChange)
		{
			if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
			{
				throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
			}

			var sqlBuilder = new StringBuilder();
			sqlBuilder.Append("UPDATE ");
			sqlBuilder.Append(ContactsTableName);
			sqlBuilder.Append(" SET ");
			sqlBuilder.Append(CompanyFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Company));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(ContactFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.PrimaryContact));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(PhoneFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Phone));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(FaxFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Fax));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(EmailFieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Email));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Address1FieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address1));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Address2FieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address2));
			sqlBuilder.AppendLine(", ");
			sqlBuilder.Append(Address3FieldName);
			sqlBuilder.Append(" = ");
			sqlBuilder.Append(EscapedStringWithQuotes(contact.Address3));
			// Every row sharing the old company name is updated. The statement has already run by
			// the time a count other than one throws.
			sqlBuilder.AppendLine(" WHERE ");
			sqlBuilder.AppendLine(@"sSupplier = " + EscapedStringWithQuotes(companyBeforeChange));

			object recordsAffected;
			Connection.Execute(sqlBuilder.ToString(), out recordsAffected);

			if ((int)recordsAffected != 1)
			{
				throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "Contact", recordsAffected));
			}
		}

		/// <summary>
		/// Deletes by company name without checking the connection state. Zero matches throws, and
		/// so does a count above one, after the DELETE has run.
		/// </summary>
		public void DeleteOne(string companyName)
		{
			var sql = "DELETE FROM [Suppliers] WHERE [sSupplier] = " + EscapedStringWithQuotes(companyName);
			_logger.Debug(sql);

			object recordsAffected;
			Connection.Execute(sql, out recordsAffected);

			if ((int)recordsAffected != 1)
			{
				throw new Exception("Attempted to remove the supplier '" + companyName + "' but no record was found in the database.");
			}
		}
	}
}
