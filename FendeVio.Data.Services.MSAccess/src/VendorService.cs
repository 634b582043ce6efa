/*
 * Reads and writes the supplier record in an Access database over an ADO connection, building SQL
 * text from a fixed set of thirteen column names. Insert and Update send every column in one
 * statement and check the affected-row count. Reads go two ways: FindFirst hands a query to the
 * base class's FindOneWithQuery, which maps a row through CreateEntityFromFields, while GetName
 * and GetVersion open their own client-side, static, read-only recordsets and close them before
 * returning. Insert and Update reject a missing or closed connection; the read methods do not
 * check it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using FendeVio.Data.Services.MSAccess;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM-visible access to the VendorInfo table, which is expected to hold one supplier row.
    /// </summary>
    [ComVisible(true)]
    [Guid("f79e1669-f50e-4168-b9bc-f11f817cb87d")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IVendorService))]
    public class VendorService : AdoEntityServiceBase<Vendor>, IVendorService
    {
        /// <summary>
        /// GetName, GetVersion and FindFirst wrap this name in brackets, while Insert and Update
        /// use it bare.
        /// </summary>
        private const string VendorTableName = "VendorInfo";

        #region Table Field Names
        /// <summary>
        /// These names must match the Access columns exactly, because CreateEntityFromFields looks
        /// fields up by them and the write methods put them straight into SQL text.
        /// </summary>
        private const string VendorIdFieldName = "VendorID";
        private const string VendorNameFieldName = "sVendorName";
        private const string PhoneFieldName = "sPhone";
        private const string FaxFieldName = "sFax";
        private const string ContactFieldName = "sContact";
        private const string Address1FieldName = "sAddress1";
        private const string Address2FieldName = "sAddress2";
        private const string Address3FieldName = "sAddress3";
        private const string EmailFieldName = "sEmail";
        private const string WebSiteFieldName = "sWebSite";
        private const string AddToStockFieldName = "pAddToStock";
        /// <summary>
        /// iAppVersion is an integer written without quotes, while sAppVersion is quoted text that
        /// is parsed back into a Version when read.
        /// </summary>
        private const string AppVersionNumberFieldName = "iAppVersion";
        private const string AppVersionFieldName = "sAppVersion";

        #endregion

        /// <summary>
        /// This constructor assigns no Connection, so one must be set before any method here is
        /// called.
        /// </summary>
        public VendorService() : base(log4net.LogManager.GetLogger("VendorService"))
        {
        }

        public VendorService(IVendorConnectionProvider provider) : base(log4net.LogManager.GetLogger("VendorService"))
        {
            // Only the connection reference present at construction is copied, so a provider that
            // later swaps its Connection is not followed.
            Connection = provider.Connection;
        }

        /// <summary>
        /// Inserts a row using the id the caller supplies. Strings are trimmed and quote-escaped,
        /// and null strings become NULL. Throws unless exactly one row is affected.
        /// </summary>
        public void Insert(Vendor vendor)
        {
            // Only a null connection or the closed state is rejected here; any other state goes on
            // to Execute.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // The column list and the VALUES list must stay in the same order, with sAppVersion
            // before iAppVersion in both, or values land in the wrong columns.
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO ");
            sb.Append(VendorTableName + " (");

            sb.Append(VendorIdFieldName);
            sb.Append(", ");

            sb.Append(VendorNameFieldName);
            sb.Append(", ");

            sb.Append(PhoneFieldName);
            sb.Append(", ");

            sb.Append(FaxFieldName);
            sb.Append(", ");

            sb.Append(ContactFieldName);
            sb.Append(", ");

            sb.Append(Address1FieldName);
            sb.Append(", ");

            sb.Append(Address2FieldName);
            sb.Append(", ");

            sb.Append(Address3FieldName);
            sb.Append(", ");

            sb.Append(EmailFieldName);
            sb.Append(", ");

            sb.Append(WebSiteFieldName);
            sb.Append(", ");

            sb.Append(AddToStockFieldName);
            sb.Append(", ");

            sb.Append(AppVersionFieldName);
            sb.Append(", ");

            sb.Append(AppVersionNumberFieldName);
            sb.Append(") VALUES (");

            // Id and AppVersionNumber are appended as numbers without quotes, unlike the text
            // fields.
            sb.Append(vendor.Id);
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.VendorName));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Phone));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Fax));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Contact));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Address1));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Address2));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Address3));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.Email));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.WebSite));
            sb.Append(", ");

            sb.Append(EscapedStringWithQuotes(vendor.AddToStock));
            sb.Append(", ");

            // AppVersion must not be null, or ToString throws NullReferenceException.
            sb.Append(EscapedStringWithQuotes(vendor.AppVersion.ToString()));
            sb.Append(", ");

            sb.Append(vendor.AppVersionNumber);
            sb.Append(")");

            object rowsAffected;
            // Execute reports the row count through rowsAffected, and the unboxing cast below
            // expects it to hold an int.
            Connection.Execute(sb.ToString(), out rowsAffected);

            // The check runs after the statement has executed, so the exception reports a count
            // but does not undo anything written.
            if ((int)rowsAffected != 1)
            {
                throw new Exception("Failed to insert vendor into the database.");
            }
        }

        public Vendor FindFirst()
        {
            // TOP 1 has no ORDER BY, so when the table holds several rows the engine decides which
            // one comes back.
            return FindOneWithQuery("SELECT TOP 1 * FROM [" + VendorTableName + "]");
        }

        /// <summary>
        /// Reads the name from the first row the query returns. Returns null when the table is
        /// empty or the name is null.
        /// </summary>
        public string GetName()
        {
            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;

            // Unlike GetVersion this query has no TOP 1, but only the first row is read, so every
            // other row is ignored.
            var query = "SELECT [" + VendorNameFieldName + "] " +
                        "FROM [" + VendorTableName + "]";

            _logger.Debug(query);
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            string name = null;
            if (!rs.EOF)
            {
                // A database NULL arrives as DBNull, which the as-cast turns into null rather than
                // throwing.
                name = rs.Fields[VendorNameFieldName].Value as string;
            }

            rs.Close();

            return name;
        }

        /// <summary>
        /// A missing row or a null version both fall back to 15.0.0.0. Text that is not a valid
        /// version throws from the Version constructor.
        /// </summary>
        public Version GetVersion()
        {
            var rs = new Recordset();
            rs.CursorLocation = CursorLocationEnum.adUseClient;

            var query = "SELECT TOP 1 * " +
                        "FROM [" + VendorTableName + "]";

            _logger.Debug(query);
            rs.Open(query, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, (int)ExecuteOptionEnum.adOptionUnspecified);

            Version version = null;
            if (!rs.EOF)
            {
                version = new Version(rs.Fields[AppVersionFieldName].Value as string ?? "15.0.0.0");
            }
            else
            {
                // Return early version number if no record found.
                version = new Version("15.0.0.0");
            }

            rs.Close();

            return version;
        }


        /// <summary>
        /// Null text columns become empty strings, except AddToStock, which stays null. A non-int
        /// version number becomes 0. The id cast expects a 16-bit value and throws otherwise.
        /// </summary>
        protected override Vendor CreateEntityFromFields(Fields f)
        {
            var v = new Vendor();
            // Unboxing needs the boxed value to be a short exactly, so a column returning Int32
            // throws InvalidCastException even for an id such as 5.
            v.Id = (short)f[VendorIdFieldName].Value;
            v.VendorName = f[VendorNameFieldName].Value as string ?? string.Empty;
            v.Phone = f[PhoneFieldName].Value as string ?? string.Empty;
            v.Fax = f[FaxFieldName].Value as string ?? string.Empty;
            v.Contact = f[ContactFieldName].Value as string ?? string.Empty;
            v.Address1 = f[Address1FieldName].Value as string ?? string.Empty;
            v.Address2 = f[Address2FieldName].Value as string ?? string.Empty;
            v.Address3 = f[Address3FieldName].Value as string ?? string.Empty;
            v.Email = f[EmailFieldName].Value as string ?? string.Empty;
            v.WebSite = f[WebSiteFieldName].Value as string ?? string.Empty;
            v.AddToStock = f[AddToStockFieldName].Value as string;
            // The as int? cast yields null for DBNull and for any other boxed type, so a column
            // returned as a short would also read as 0.
            v.AppVersionNumber = (f[AppVersionNumberFieldName].Value as int?) ?? 0;
            v.AppVersion = new Version(f[AppVersionFieldName].Value as string ?? "15.0.0.0");
            return v;
        }

        /// <summary>
        /// The statement has no WHERE clause, so every row is rewritten, including VendorID. Throws
        /// unless exactly one row was affected, so a table with zero or several rows fails after
        /// the update has already run.
        /// </summary>
        public void Update(Vendor vendor)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // AppendLine puts a line break after each assignment; SQL treats it as whitespace, so
            // the statement stays one UPDATE.
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE ");
            sb.Append(VendorTableName);
            sb.Append(" SET ");

            // VendorID is rewritten with vendor.Id too, so calling Update with a different id
            // changes the key of the stored row.
            sb.Append(VendorIdFieldName);
            sb.Append(" = ");
            sb.Append(vendor.Id);
            sb.AppendLine(", ");

            sb.Append(VendorNameFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.VendorName));
            sb.AppendLine(", ");

            sb.Append(PhoneFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Phone));
            sb.AppendLine(", ");

            sb.Append(FaxFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Fax));
            sb.AppendLine(", ");

            sb.Append(ContactFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Contact));
            sb.AppendLine(", ");

            sb.Append(Address1FieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Address1));
            sb.AppendLine(", ");

            sb.Append(Address2FieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Address2));
            sb.AppendLine(", ");

            sb.Append(Address3FieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Address3));
            sb.AppendLine(", ");

            sb.Append(EmailFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.Email));
            sb.AppendLine(", ");

            sb.Append(WebSiteFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.WebSite));
            sb.AppendLine(", ");

            sb.Append(AddToStockFieldName);
            sb.Append(" = ");
            sb.Append(EscapedStringWithQuotes(vendor.AddToStock));
            sb.AppendLine(", ");

            sb.Append(AppVersionFieldName);
            sb.Append(" = ");
            // As in Insert, a null AppVersion throws NullReferenceException here, before any SQL
            // is sent.
            sb.Append(EscapedStringWithQuotes(vendor.AppVersion.ToString()));
            sb.AppendLine(", ");

            sb.Append(AppVersionNumberFieldName);
            sb.Append(" = ");
            sb.Append(vendor.AppVersionNumber);

            object rowsAffected;
            Connection.Execute(sb.ToString(), out rowsAffected);

            // For example, an empty table gives 0 and two rows give 2; both throw, but with two
            // rows both have already been overwritten with the same values.
            if ((int)rowsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", "Vendor", rowsAffected));
            }
        }
    }
}
