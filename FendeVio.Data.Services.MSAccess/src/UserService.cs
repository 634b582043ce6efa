/*
 * Stores and reads user records in an Access Users table through an ADO connection, and exposes
 * them to COM. Update and Insert first check that a connection exists and is not closed. They then
 * fill in derived fields, validate the user, build SQL by joining escaped values into the text,
 * execute it, and require exactly one affected row. Lookups build SELECT statements and pass them
 * to base-class query helpers, which turn each row into a User through CreateEntityFromFields.
 * Insert reads GetLastIdentity only after the row count check passes, so those two steps must stay
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ADODB;
using log4net;
using FendeVio.Data.Validation;
using FendeVio.Entities;
using FendeVio.Entities.Lists;
using _Connection = ADODB._Connection;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// the object only through IUserService, its default interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("B113CA67-F085-4E2E-8707-3CEEC50E6CF0")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUserService))]
    public class UserService : AdoEntityServiceBase<User>, IUserService
    {
        private const string UsersTableName = "Users";

        /// <summary>
        /// These names must match the Users table's column names exactly, because every query and
        /// CreateEntityFromFields look up columns by these strings.
        /// </summary>
        private const string IdFieldName = "UserID";
        private const string UserNameFieldName = "sUserName";
        private const string FirstNameFieldName = "sFirstName";
        private const string LastNameFieldName = "sLastName";
        private const string JobTitleFieldName = "sJobTitle";
        private const string PhoneFieldName = "sPhone";
        private const string FaxFieldName = "sFax";
        private const string EmailFieldName = "sEmail";
        private const string UidFieldName = "sUid";
        private const string LicenseEmailFieldName = "LicenseEmail";

        /// <summary>
        /// COM creation needs a public parameterless constructor. An instance made this way
        /// validates users with UserValidator and has no connection until one is assigned.
        /// </summary>
        public UserService() : base(LogManager.GetLogger("UserService"))
        {
            // The factory ignores the type it is given and returns a UserValidator for any
            // request.
            _validationProvider = new ValidationProvider(type => new UserValidator());
        }

        private readonly IValidationProvider _validationProvider;

        /// <summary>
        /// Chaining to this() sets up the logger; the body then replaces the default validation
        /// provider and takes the connection from the provider.
        /// </summary>
        public UserService(IValidationProvider validationProvider, IMasterConnectionProvider connectionProvider)
            : this()
        {
            _validationProvider = validationProvider;
            Connection = connectionProvider.Connection;
        }

        public void Update(User user)
        {
            // Only the closed state is rejected, so a connection in any other state gets past this
            // check.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // Update keeps an existing Uid and generates one only when it is blank, unlike Insert,
            // which always replaces it.
            if (string.IsNullOrWhiteSpace(user.Uid))
            {
                user.Uid = Guid.NewGuid().ToString();
            }
            // Validation runs after the Uid is filled in, so the validator sees the finished
            // record.
            _validationProvider.Validate(user);

            // String values go through EscapedStringWithQuotes, while the integer Id is formatted
            // into the WHERE clause without quotes.
            var sql = "UPDATE [" + UsersTableName + "] " +
                "SET " +
                    "[" + UserNameFieldName + "] = " + EscapedStringWithQuotes(user.UserName) + ", " +
                    "[" + FirstNameFieldName + "] = " + EscapedStringWithQuotes(user.FirstName) + ", " +
                    "[" + LastNameFieldName + "] = " + EscapedStringWithQuotes(user.LastName) + ", " +
                    "[" + JobTitleFieldName + "] = " + EscapedStringWithQuotes(user.JobTitle) + ", " +
                    "[" + PhoneFieldName + "] = " + EscapedStringWithQuotes(user.Phone) + ", " +
                    "[" + FaxFieldName + "] = " + EscapedStringWithQuotes(user.Fax) + ", " +
                    "[" + EmailFieldName + "] = " + EscapedStringWithQuotes(user.Email) + ", " +
                    "[" + UidFieldName + "] = " + EscapedStringWithQuotes(user.Uid) + ", " +
                    "[" + LicenseEmailFieldName + "] = " + EscapedStringWithQuotes(user.LicenseEmail) + " " +
                "WHERE " + string.Format("[{0}] = {1}", IdFieldName, user.Id);
            _logger.Debug(sql);
            object outParameter;
            // ADO returns the number of affected records through the out parameter as a boxed int,
            // which the next line unboxes.
            Connection.Execute(sql, out outParameter, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
            int recordsAffected = (int)outParameter;
            // A count of zero means no row has this Id; a count above one also throws, even though
            // the message only mentions a missing record.
            if (recordsAffected != 1)
            {
                throw new Exception(string.Format("Attempted to update a user with Id '{0}' but no record was found in the database.", user.Id));
            }
        }

        public void Insert(User user)
        {
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }
            // Any Uid the caller set is overwritten with a fresh GUID string.
            user.Uid = Guid.NewGuid().ToString();
            // The user name is derived only when FirstName is present; for example, "Ann" and
            // "Lee" give "alee", and "Ann" with a blank LastName gives "ann". When FirstName is
            // blank, the UserName the caller supplied is kept.
            if (!string.IsNullOrWhiteSpace(user.FirstName))
            {
                user.UserName = string.IsNullOrWhiteSpace(user.LastName)
                    ? user.FirstName.ToLower()
                    : string.Format("{0}{1}", user.FirstName.ToLower()[0], user.LastName.ToLower());
            }
            _validationProvider.Validate(user);

            var sql = "INSERT INTO [" + UsersTableName + "] " +
                            "([" + UserNameFieldName + "]," + 
                            "[" + FirstNameFieldName + "]," +
                            "[" + LastNameFieldName + "]," +
                            "[" + JobTitleFieldName + "]," +
                            "[" + PhoneFieldName + "]," +
                            "[" + FaxFieldName + "]," +
                            "[" + EmailFieldName + "]," +
                            "[" + UidFieldName + "]," +
                            "[" + LicenseEmailFieldName + "])" +
                        " VALUES (" +
                            EscapedStringWithQuotes(user.UserName) + ", " +
                            EscapedStringWithQuotes(user.FirstName) + ", " +
                            EscapedStringWithQuotes(user.LastName) + ", " +
                            EscapedStringWithQuotes(user.JobTitle) + ", " +
                            EscapedStringWithQuotes(user.Phone) + ", " +
                            EscapedStringWithQuotes(user.Fax) + ", " +
                            EscapedStringWithQuotes(user.Email) + ", " +
                            EscapedStringWithQuotes(user.Uid) + ", " +
                            EscapedStringWithQuotes(user.LicenseEmail) + ")";
            _logger.Debug(sql);
            object outParameter;
            Connection.Execute(
                sql.ToString(),
                out outParameter,
                (int)ADODB.CommandTypeEnum.adCmdUnspecified);
            int recordsAffected = (int)outParameter;
            if (recordsAffected != 1)
            {
                throw new Exception("Failed to insert user into the database.");
            }
            // The new Id is written back to the caller's object only after the single-row insert
            // is confirmed.
            user.Id = GetLastIdentity();
        }

        /// <summary>
        /// An unassigned user here is one whose LicenseEmail column IS NULL; the same Id with a
        /// license email set returns what FindOneWithQuery gives for no match.
        /// </summary>
        public User FindOneUnassignedById(int id)
        {
            var sql = "SELECT * FROM [" + UsersTableName + "] " +
                string.Format("WHERE [{0}] = {1} AND [{2}] IS NULL", IdFieldName, id, LicenseEmailFieldName);
            return FindOneWithQuery(sql);
        }

        public User FindOneByLicenseEmail(string email)
        {
            var sql = "SELECT * FROM [" + UsersTableName + "] " +
               "WHERE [" + LicenseEmailFieldName + "] = " + EscapedStringWithQuotes(email);
            return FindOneWithQuery(sql);
        }

        /// <summary>
        /// Missing text columns become empty strings, except LicenseEmail, which stays null so that
        /// the null-means-unassigned distinction used by FindOneUnassignedById survives. The Id
        /// cast throws if the column value is not an int.
        /// </summary>
        protected override User CreateEntityFromFields(Fields f)
        {
            var user = new User
            {
                Id = (int)f[IdFieldName].Value,
                UserName = f[UserNameFieldName].Value as string ?? string.Empty,
                FirstName = f[FirstNameFieldName].Value as string ?? string.Empty,
                LastName = f[LastNameFieldName].Value as string ?? string.Empty,
                JobTitle = f[JobTitleFieldName].Value as string ?? string.Empty,
                Phone = f[PhoneFieldName].Value as string ?? string.Empty,
                Fax = f[FaxFieldName].Value as string ?? string.Empty,
                Email = f[EmailFieldName].Value as string ?? string.Empty,
                Uid = f[UidFieldName].Value as string ?? string.Empty,
                LicenseEmail = f[LicenseEmailFieldName].Value as string
            };
            return user;
        }

        /// <summary>
        /// Wraps the sequence from Find in a UserList.
        /// </summary>
        public UserList FindAll()
        {
            return new UserList(Find());
        }

        public IEnumerable<User> Find()
        {
            // No WHERE clause is used, so every row in the table is returned through
            // FindManyWithQuery.
            var sql = "SELECT * FROM " + UsersTableName;
            return FindManyWithQuery(sql);
        }

        public User FindOne(int id)
        {
            // The id is an int, so formatting it straight into the SQL text needs no escaping.
            var sql = "SELECT * FROM [" + UsersTableName + "] " + string.Format("WHERE [{0}] = {1}", IdFieldName, id);
            return FindOneWithQuery(sql);
        }
    }
}
