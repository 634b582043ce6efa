/*
 * Reads, inserts and updates customer contact rows in the master Access database over an ADO
 * connection, exposed to COM through IContactService. Every text column is written through
 * EscapedStringWithQuotes into SQL built with StringBuilder, and rows are read back via the base
 * class helper that calls CreateEntityFromFields. Insert and Update refuse to run on a missing or
 * closed connection, and each requires exactly one affected row. Insert fills in the new Id
 * afterwards. Update rewrites every text column, matching on CustID.
 */
using ADODB;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Exposed to COM clients only through IContactService, since no class interface is generated;
    /// the fixed GUID keeps the COM class identity stable across builds.
    /// </summary>
    [ComVisible(true)]
    [Guid("55F3781D-1776-48D8-8562-94F38E05C08F")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IContactService))]
    public class ContactService : AdoEntityServiceBase<Contact>, IContactService
    {
        /// <summary>
        /// Only Update reads this constant; Insert and FindOne spell the table name out, so
        /// renaming the table means editing all three.
        /// </summary>
        private const string ContactsTableName = "Customers";
        /// <summary>
        /// Primary key column; its value goes into Contact.Id and into the WHERE clauses of FindOne
        /// and Update.
        /// </summary>
        private const string IdFieldName = "CustID";
        private const string CompanyFieldName = "sCompany";
        private const string BusinessTypeFieldName = "sBusinessType";
        private const string ContactFieldName = "sContact";
        private const string PhoneFieldName = "sPhone";
        private const string FaxFieldName = "sFax";
        private const string MobileFieldName = "sMobile";
        private const string EmailFieldName = "sEmail";
        private const string Address1FieldName = "sAddress1";
        private const string Address2FieldName = "sAddress2";
        private const string Address3FieldName = "sAddress3";
        /// <summary>
        /// Notes are stored in the mNotes column and are read and written as plain text like the
        /// other fields.
        /// </summary>
        private const string NotesFieldName = "mNotes";

        public ContactService(IMasterConnectionProvider provider)
            : base(log4net.LogManager.GetLogger("ContactService"))
        {
            // The connection comes from the master connection provider, not the vendor one used
            // for component parts.
            Connection = provider.Connection;
        }

        /// <summary>
        /// Unlike the component-part insert, the contact's Id is not checked first; the key column
        /// is left out of the column list, and Id is assigned from GetLastIdentity after the insert
        /// succeeds.
        /// </summary>
        public void Insert(Contact contact)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            var builder = new StringBuilder();
            builder.Append("INSERT INTO ");
            builder.Append("Customers (");
            builder.Append(CompanyFieldName);
            builder.Append(", ");
            builder.Append(BusinessTypeFieldName);
            builder.Append(", ");
            builder.Append(ContactFieldName);
            builder.Append(", ");
            builder.Append(PhoneFieldName);
            builder.Append(", ");
            builder.Append(FaxFieldName);
            builder.Append(", ");
            builder.Append(MobileFieldName);
            builder.Append(", ");
            builder.Append(EmailFieldName);
            builder.Append(", ");
            builder.Append(Address1FieldName);
            builder.Append(", ");
            builder.Append(Address2FieldName);
            builder.Append(", ");
            builder.Append(Address3FieldName);
            builder.Append(", ");
            builder.Append(NotesFieldName);
            builder.Append(") VALUES (");
            // Each text value goes through the same helper, so all eleven columns are written in
            // one consistent quoted form.
            builder.Append(EscapedStringWithQuotes(contact.Company));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.BusinessType));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.PrimaryContact));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Phone));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Fax));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Mobile));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Email));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Address1));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Address2));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Address3));
            builder.Append(", ");
            builder.Append(EscapedStringWithQuotes(contact.Notes));
            builder.Append(")");

            object rows;
            Connection.Execute(builder.ToString(), out rows, (int)ExecuteOptionEnum.adOptionUnspecified);

            // Any count but 1 throws, and contact.Id keeps its earlier value.
            if ((int)rows != 1)
            {
                throw new Exception("Failed to insert contact into the database.");
            }

            // Called right after the insert on the same connection, so the value assigned to Id
            // goes with this statement.
            contact.Id = GetLastIdentity();
        }

        /// <summary>
        /// The key is an int, so it is formatted straight into the WHERE clause.
        /// </summary>
        public Contact FindOne(int custId)
        {
            var query =
                "SELECT * FROM [Customers] " +
                string.Format("WHERE [{0}] = {1}", IdFieldName, custId);
            return FindOneWithQuery(query);
        }

        protected override Contact CreateEntityFromFields(Fields f)
        {
            // Only CustID is cast directly and throws on null. Every other column uses "as
            // string", so an empty database value, or any non-string value, comes back as null
            // instead of an error.
            var contact = new Contact
            {
                Id = (int)f[IdFieldName].Value,
                Company = f[CompanyFieldName].Value as string,
                BusinessType = f[BusinessTypeFieldName].Value as string,
                PrimaryContact = f[ContactFieldName].Value as string,
                Phone = f[PhoneFieldName].Value as string,
                Fax = f[FaxFieldName].Value as string,
                Mobile = f[MobileFieldName].Value as string,
                Email = f[EmailFieldName].Value as string,
                Address1 = f[Address1FieldName].Value as string,
                Address2 = f[Address2FieldName].Value as string,
                Address3 = f[Address3FieldName].Value as string,
                Notes = f[NotesFieldName].Value as string
            };

            return contact;
        }

        /// <summary>
        /// Every text column is rewritten from the entity, so a property left null is written back
        /// through the same helper as Insert uses. Unlike the component-part update, no edit date
        /// is stamped.
        /// </summary>
        public void Update(Contact contact)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            var builder = new StringBuilder();
            builder.Append("UPDATE ");
            builder.Append(ContactsTableName);
            builder.Append(" SET ");
            builder.Append(CompanyFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Company));
            builder.AppendLine(", ");
            builder.Append(BusinessTypeFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.BusinessType));
            builder.AppendLine(", ");
            builder.Append(ContactFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.PrimaryContact));
            builder.AppendLine(", ");
            builder.Append(PhoneFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Phone));
            builder.AppendLine(", ");
            builder.Append(FaxFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Fax));
            builder.AppendLine(", ");
            builder.Append(MobileFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Mobile));
            builder.AppendLine(", ");
            builder.Append(EmailFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Email));
            builder.AppendLine(", ");
            builder.Append(Address1FieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Address1));
            builder.AppendLine(", ");
            builder.Append(Address2FieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Address2));
            builder.AppendLine(", ");
            builder.Append(Address3FieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Address3));
            builder.AppendLine(", ");
            builder.Append(NotesFieldName);
            builder.Append(" = ");
            builder.Append(EscapedStringWithQuotes(contact.Notes));
            builder.AppendLine(" ");
            builder.AppendLine("WHERE ");
            // Only CustID identifies the row; a contact whose Id was never set by Insert or
            // FindOne will normally match nothing.
            builder.AppendLine(string.Format("{0} = {1}", IdFieldName, contact.Id));

            object recordsAffected;
            Connection.Execute(builder.ToString(), out recordsAffected, (int)ExecuteOptionEnum.adOptionUnspecified);
            // A count of 0, as from an unknown Id, throws with the count in the message; the
            // contact object itself is not changed by Update.
            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "Contact", recordsAffected));
            }
        }
    }
}
