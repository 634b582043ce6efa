/*
 * Base class for services that work with an Access database through an ADODB Connection. It holds
 * the connection and a log4net logger, and its helpers turn .NET values into SQL literal text for
 * queries that are built as strings. Derived services set Connection before they query, and
 * GetLastIdentity reads the identity produced by the latest insert on that connection.
 */
using System;
using System.Globalization;
using log4net;
using ADODB;

namespace FendeVio.Data.Services.MSAccess
{
    public abstract class AdoDbServiceBase
    {
        /// <summary>
        /// Format string with one placeholder, which derived classes fill with the name of the
        /// method that found Connection null or closed.
        /// </summary>
        protected const string InvalidConnectionErrorMessage = "Cannot call {0} without first setting an open connection.";
        /// <summary>
        /// Only the ILog constructor sets this; each derived service here passes a logger, so Debug
        /// calls have a target.
        /// </summary>
        protected ILog _logger;

        public AdoDbServiceBase()
        {
        }

        public AdoDbServiceBase(ILog logger)
        {
            _logger = logger;
        }

        public virtual Connection Connection { get; set; }

        protected int GetLastIdentity()
        {
            var recordSet = new RecordsetClass();
            recordSet.CursorLocation = CursorLocationEnum.adUseClient;

            _logger.Debug("SELECT @@IDENTITY");
            recordSet.Open("SELECT @@IDENTITY", Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

            var identity = (int)recordSet.Fields[0].Value;

            recordSet.Close();
            return identity;
        }

        /// <summary>
        /// Trims the text, doubles each single quote and wraps it in quotes, so "  it's " becomes
        /// 'it''s'. A null input becomes the unquoted keyword NULL.
        /// </summary>
        protected string EscapedStringWithQuotes(string s)
        {
            if (s == null)
            {
                return "NULL";
            }

            // Substitute double quotation marks in place of all single quotes: ' -> ''
            // Add escaped single quotes around the string.
            return "'" + s.Trim().Replace("'", @"''") + "'";
        }

        /// <summary>
        /// Builds an Access date literal delimited by #, using invariant culture so the separators
        /// do not follow the machine's locale. Null gives NULL.
        /// </summary>
        protected string DateToDbString(DateTime? d)
        {
            if (!d.HasValue)
            {
                return "NULL";
            }

            return string.Concat("#", d.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), "#");
        }

        /// <summary>
        /// Reads d as an OLE Automation date, whose fraction is the time of day (x.5 gives
        /// 12:00:00), and wraps the result in single quotes rather than # delimiters.
        /// </summary>
        protected string DoubleToDateString(double? d)
        {
            if (!d.HasValue)
            {
                return "NULL";
            }

            return string.Concat("'", DateTime.FromOADate((double)d).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), "'");
        }

        /// <summary>
        /// Uses the invariant number format, so 1.5 stays "1.5" on any locale. With
        /// prefixWithOperatorForUpdate it returns " = 1.5" or " = NULL" for SET clauses.
        /// </summary>
        protected string ValueOrNull<T>(T? nullableValue, bool prefixWithOperatorForUpdate = false) where T : struct
        {
            if (prefixWithOperatorForUpdate)
            {
                return string.Concat(" = ",
                    nullableValue.HasValue ? string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", nullableValue.Value) : "NULL");
            }
            return !nullableValue.HasValue ? "NULL" : string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}", nullableValue.Value);
        }
    }
}
