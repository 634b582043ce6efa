/*
 * Reads and writes catalog records held in the Vendors table, building Jet SQL text by hand.
 * CreateEntityFromFields maps each row to a Catalog, and the inherited FindOneWithQuery and
 * FindManyWithQuery use it. The connection comes from the provider given to the constructor.
 * Insert, Update, Delete and UpdateLastOpened each require exactly one affected row and throw
 * otherwise. The user-scoped queries treat rows with a null or empty sUid as shared and return
 * them for every user id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ADODB;
using System.Text;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using FendeVio.Entities;
using File = System.IO.File;

namespace FendeVio.Data.Services.MSAccess
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("F9D57FD8-1786-4218-B043-5DE826440699")]
    public class CatalogService : AdoEntityServiceBase<Catalog>, ICatalogService
    {
        const string CatalogsTableName = "Vendors";

        const string IdFieldName = "VendorID";
        const string NameFieldName = "sVendorName";
        const string FullPathFieldName = "sVendorPath";
        const string LastOpenedFieldName = "dLastOpened";
        const string UserIdFieldName = "sUid";

        /// <summary>
        /// Keeps the provider's connection object; this service opens and closes no connection
        /// itself.
        /// </summary>
        public CatalogService(IMasterConnectionProvider provider) 
            : base("CatalogService")
        {
            Connection = provider.Connection;
        }
        
        public void Insert(Catalog catalog)
        {
            // Fails early with InvalidOperationException when no connection is set or it is
            // closed.
            if (Connection == null || Connection.State == ((int)ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, nameof(Insert)));
            }

            var stb = new StringBuilder();
            stb.Append("INSERT INTO ");
            stb.Append("Vendors (");
            stb.Append(NameFieldName);
            stb.Append(", ");
            stb.Append(FullPathFieldName);
            stb.Append(", ");
            stb.Append(LastOpenedFieldName);
            stb.Append(", ");
            stb.Append(UserIdFieldName);
            stb.Append(") VALUES (");
            stb.Append(EscapedStringWithQuotes(catalog.Name));
            stb.Append(", ");
            // Forward slashes in the path become backslashes before storing, so C:/cat/a.mdb is
            // saved as C:\cat\a.mdb.
            stb.Append(EscapedStringWithQuotes(catalog.FullPath.Replace("/", @"\")));
            stb.Append(", ");
            stb.Append(DateToDbString(catalog.LastOpened));
            stb.Append(", ");
            stb.Append(EscapedStringWithQuotes(catalog.Uid));
            stb.Append(")");

            object recordsAffected;
            Connection.Execute(stb.ToString(), out recordsAffected);
            // Anything other than one inserted row throws, and the Id is assigned from
            // GetLastIdentity only after that check passes.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert Catalog into the database.");
            }
            catalog.Id = GetLastIdentity();
        }

        public Catalog FindOne(int catalogId)
        {
            var orderByInsertedSince = "SELECT * FROM [Vendors] "
                + $"WHERE [{IdFieldName}] = {catalogId}";
            return FindOneWithQuery(orderByInsertedSince);
        }

        public IEnumerable<Catalog> Find()
        {
            const string selectQuery = "SELECT * FROM [Vendors]";
            return FindManyWithQuery(selectQuery);
        }

        public IEnumerable<Catalog> FindForUserId(string uid)
        {
            // bShared is true for rows whose sUid is null or empty. The filter returns those
            // shared rows plus the caller's own. Single quotes in uid are doubled, so a'b becomes
            // 'a''b'. A null uid leaves '' in the list, which returns only shared rows.
            var sql = "SELECT [VendorID], [sVendorName], [sVendorPath], [dLastOpened], [sUid], (ISNULL([sUid]) OR [sUid] = '') AS [bShared] FROM [Vendors] WHERE (ISNULL([sUid]) OR [sUid] IN ('', '"
                + $"{uid?.Replace("'", "''")}"
                + $"'))";
            return FindManyWithQuery(sql);
        }

        public Catalog FindOne(string uid, string databasePath)
        {
            // The path comparison needs a value, so a null path is rejected, while a null uid only
            // narrows the match to shared rows.
            if (databasePath == null)
                throw new ArgumentNullException(nameof(databasePath));

            return FindOneWithQuery("SELECT * FROM [Vendors] "
                + $"WHERE (ISNULL([sUid]) OR [sUid] IN ('', '{uid?.Replace("'", "''")}')) AND [sVendorPath] = {EscapedStringWithQuotes(databasePath)}");
        }

        protected override Catalog CreateEntityFromFields(Fields fields)
        {
            // Text and date columns use as-casts, so a database null becomes a null property.
            // VendorID is cast directly and must hold an integer.
            return new Catalog
            {
                Id = (int) fields[IdFieldName].Value,
                Name = fields[NameFieldName].Value as string,
                FullPath = fields[FullPathFieldName].Value as string,
                Uid = fields[UserIdFieldName].Value as string,
                LastOpened = fields[LastOpenedFieldName].Value as DateTime?,
            };
        }

        public void UpdateLastOpened(int id)
        {
            // Stamps the row with local time, not UTC.
            var now = DateTime.Now;
            var queryString = $"UPDATE [{CatalogsTableName}] SET [{LastOpenedFieldName}] = {DateToDbString(now)} WHERE {IdFieldName} = {id}";
            _logger.Debug(queryString);
            Connection.Execute(queryString, out var recordAffected);
            if ((int)recordAffected != 1)
                throw new Exception("Failed to insert Catalog into the database.");
        }

        public void Update(Catalog catalog)
        {
            var stb = new StringBuilder();
            stb.Append("UPDATE [Vendors] SET ");
            stb.Append(NameFieldName);
            stb.Append(" = ");
            stb.Append(EscapedStringWithQuotes(catalog.Name));
            stb.Append(", ");
            stb.Append(FullPathFieldName);
            stb.Append(" = ");
            stb.Append(EscapedStringWithQuotes(catalog.FullPath));
            stb.Append(", ");
            stb.Append(LastOpenedFieldName);
            stb.Append(" = ");
            stb.Append(DateToDbString(catalog.LastOpened));
            stb.Append(", ");
            stb.Append(UserIdFieldName);
            stb.Append(" = ");
            stb.Append(EscapedStringWithQuotes(catalog.Uid));
            // Targets the row by catalog.Id. If no row has that id, zero rows are affected and the
            // check below throws.
            stb.Append($" WHERE {IdFieldName} = {catalog.Id}");

            Connection.Execute(stb.ToString(), out var recordsAffected);
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating {nameof(Part)} record. recordsAffected = {recordsAffected}");
            }
        }

        public void Delete(int id)
        {
            var queryString = $"DELETE FROM [{CatalogsTableName}] " 
                + $"WHERE [{IdFieldName}] = {id}";
            _logger.Debug(queryString);
            Connection.Execute(queryString, out var recordsAffected);
            // Deleting an id that is not present affects no rows and throws, so a second delete of
            // the same id fails.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert Catalog into the database.");
            }
        }
    }
}
