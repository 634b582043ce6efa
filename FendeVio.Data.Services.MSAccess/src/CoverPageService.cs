/*
 * Reads, inserts and updates the single CoverPage row that belongs to a job, keyed by JobID, over
 * an ADO connection taken from the provider when the service is built. Insert and Update each
 * build one literal SQL statement from the entity's 31 properties. Text values go through
 * EscapedStringWithQuotes and dates through DateToDbString. Each statement is logged at debug
 * level and then run with Connection.Execute. FindOne builds a SELECT by job id and passes it to
 * FindOneWithQuery, while the CreateEntityFromFields override maps one record's fields back onto a
 * CoverPageData. Update requires the row to exist already, so a job's cover page has to be
 * inserted once before it can be updated.
 */
using System;
using FendeVio.Entities;
using ADODB;
using System.Runtime.InteropServices;
using FendeVio.Entities.Lists;
using System.Diagnostics.CodeAnalysis;
using log4net;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable class id. ClassInterfaceType.None stops .NET from
    /// generating a class interface, so COM callers reach the members only through the interfaces
    /// the class implements.
    /// </summary>
    [ComVisible(true)]
    [Guid("1a186dc4-f40b-465c-918f-25dfeb6e67cb")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICoverPageService))]
    public class CoverPageService : AdoEntityServiceBase<CoverPageData>, ICoverPageService
    {
        #region Constants

        /// <summary>
        /// CreateEntityFromFields looks up fields by these strings, so each one must match a column
        /// of the CoverPage table exactly. Insert spells its column list out as literal SQL, and
        /// Update uses literals for every column except JobID and bIs11x17. Renaming a column
        /// therefore means changing the constant and the literal SQL text together.
        /// </summary>
        private const string CoverPageDataTableName = "CoverPage";
        private const string JobIdFieldName = "JobID";
        private const string Is11x17FieldName = "bIs11x17";
        private const string ProjectNameHeader1FieldName = "sProjectNameHeader1";
        private const string ProjectNameHeader2FieldName = "sProjectNameHeader2";
        private const string ProjectAddrHeaderFieldName = "mProjectAddrHeader";
        private const string GlassShopHeaderFieldName = "mGlassShopHeader";
        private const string DrawnByFieldName = "sDrawnBy";
        private const string GlazingContractorFieldName = "sGlazingContractor";
        private const string ProjectFieldName = "mProject";
        private const string DateFieldName = "dDate";
        private const string RevisionDateFieldName = "dRevisionDate";
        private const string ProjectNumberFieldName = "sProjectNumber";
        private const string GeneralContractorFieldName = "sGeneralContractor";
        private const string ArchitectFieldName = "sArchitect";
        private const string NumberOfSheetsFieldName = "sNumberOfSheets";
        private const string FrameScheduleHeaderFieldName = "sFrameScheduleHeader";
        private const string FrameScheduleFieldName = "mFrameSchedule";
        private const string GlassScheduleHeaderFieldName = "sGlassScheduleHeader";
        private const string GlassScheduleFieldName = "mGlassSchedule";
        private const string LegendsHeaderFieldName = "sLegendsHeader";
        private const string LegendsFieldName = "mLegends";
        private const string GeneralNotesHeaderFieldName = "sGeneralNotesHeader";
        private const string GeneralNotesFieldName = "mGeneralNotes";
        private const string ContractNotesHeaderFieldName = "sContractNotesHeader";
        private const string ContractNotesFieldName = "mContractNotes";
        private const string MiscNotesHeaderFieldName = "sMiscNotesHeader";
        private const string MiscNotesFieldName = "mMiscNotes";
        private const string IndexHeaderFieldName = "sIndexHeader";
        private const string IndexFieldName = "mIndex";
        private const string DoorHardwareHeaderFieldName = "sDoorHardwareHeader";
        private const string DoorHardwareFieldName = "mDoorHardware";

            #endregion

        /// <summary>
        /// The connection object is taken once, here. Every later call uses that same object and
        /// checks its State at call time, so the provider's connection only has to be open before
        /// the first query, not before construction.
        /// </summary>
        public CoverPageService(IVendorConnectionProvider provider)
            : base(LogManager.GetLogger("CoverPageService"))
        {
            Connection = provider.Connection;
        }

        public void Insert(CoverPageData coverPageData)
        {
            // Refuses to build a query when no connection is held or the connection is closed. The
            // method name is formatted into InvalidConnectionErrorMessage so the error says which
            // call failed.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // The VALUES list must follow the column list position by position, and the numbered
            // comments pair each value with its column. JobId goes in unquoted as an integer, and
            // Is11x17 goes in as the text of a C# bool, True or False, which Access SQL reads as a
            // boolean literal. For example, JobId 42 with Is11x17 true starts the list as "42,
            // True, ".
            string query = "INSERT INTO CoverPage " +
                           " (JobID, bIs11x17, sProjectNameHeader1, sProjectNameHeader2, mProjectAddrHeader, " +
                           "mGlassShopHeader, sDrawnBy, sGlazingContractor, mProject, dDate, dRevisionDate, " +
                           "sProjectNumber, sGeneralContractor, sArchitect, sNumberOfSheets, sFrameScheduleHeader, " +
                           "mFrameSchedule, sGlassScheduleHeader, mGlassSchedule, sLegendsHeader, mLegends, " +
                           "sGeneralNotesHeader, mGeneralNotes, sContractNotesHeader, mContractNotes, sMiscNotesHeader, " +
                           "mMiscNotes, sIndexHeader, mIndex, sDoorHardwareHeader, mDoorHardware) VALUES (" +
                           /* 1  */   $"{coverPageData.JobId}, " +
                           /* 2  */   $"{coverPageData.Is11x17}, " +
                           /* 3  */   EscapedStringWithQuotes(coverPageData.ProjectNameHeader1) + ", " +
                           /* 4  */   EscapedStringWithQuotes(coverPageData.ProjectNameHeader2) + ", " +
                           /* 5  */   EscapedStringWithQuotes(coverPageData.ProjectAddrHeader) + ", " +
                           /* 6  */   EscapedStringWithQuotes(coverPageData.GlassShopHeader) + ", " +
                           /* 7  */   EscapedStringWithQuotes(coverPageData.DrawnBy) + ", " +
                           /* 8  */   EscapedStringWithQuotes(coverPageData.GlazingContractor) + ", " +
                           /* 9  */   EscapedStringWithQuotes(coverPageData.Project) + ", " +
                           /* 10 */   DateToDbString(coverPageData.Date) + ", " +
                           /* 11 */   DateToDbString(coverPageData.RevisionDate) + ", " +
                           /* 12 */   EscapedStringWithQuotes(coverPageData.ProjectNumber) + ", " +
                           /* 13 */   EscapedStringWithQuotes(coverPageData.GeneralContractor) + ", " +
                           /* 14 */   EscapedStringWithQuotes(coverPageData.Architect) + ", " +
                           /* 15 */   EscapedStringWithQuotes(coverPageData.NumberOfSheets) + ", " +
                           /* 16 */   EscapedStringWithQuotes(coverPageData.FrameScheduleHeader) + ", " +
                           /* 17 */   EscapedStringWithQuotes(coverPageData.FrameSchedule) + ", " +
                           /* 18 */   EscapedStringWithQuotes(coverPageData.GlassScheduleHeader) + ", " +
                           /* 19 */   EscapedStringWithQuotes(coverPageData.GlassSchedule) + ", " +
                           /* 20 */   EscapedStringWithQuotes(coverPageData.LegendsHeader) + ", " +
                           /* 21 */   EscapedStringWithQuotes(coverPageData.Legends) + ", " +
                           /* 22 */   EscapedStringWithQuotes(coverPageData.GeneralNotesHeader) + ", " +
                           /* 23 */   EscapedStringWithQuotes(coverPageData.GeneralNotes) + ", " +
                           /* 24 */   EscapedStringWithQuotes(coverPageData.ContractNotesHeader) + ", " +
                           /* 25 */   EscapedStringWithQuotes(coverPageData.ContractNotes) + ", " +
                           /* 26 */   EscapedStringWithQuotes(coverPageData.MiscNotesHeader) + ", " +
                           /* 27 */   EscapedStringWithQuotes(coverPageData.MiscNotes) + ", " +
                           /* 28 */   EscapedStringWithQuotes(coverPageData.IndexHeader) + ", " +
                           /* 29 */   EscapedStringWithQuotes(coverPageData.Index) + ", " +
                           /* 30 */   EscapedStringWithQuotes(coverPageData.DoorHardwareHeader) + ", " +
                           /* 31 */   EscapedStringWithQuotes(coverPageData.DoorHardware) + ")";

            // The whole statement, including every text value, is written to the debug log before
            // it runs.
            _logger.Debug(query);
            object recordsAffected;
            // An options value of -1 leaves ADO to work out the command type. Unlike Update, this
            // method does not examine the count returned in recordsAffected.
            Connection.Execute(query, out recordsAffected, -1);
        }

        public CoverPageData FindOne(int jobId)
        {
            // The job id is interpolated as an integer and the brackets quote the identifiers. For
            // example, jobId 42 gives SELECT * FROM [CoverPage] WHERE [JobID] = 42.
            string query = $"SELECT * FROM [{CoverPageDataTableName}] WHERE [{JobIdFieldName}] = {jobId}";

            return FindOneWithQuery(query);
        }

        protected override CoverPageData CreateEntityFromFields(ADODB.Fields f)
        {
            // The connection is checked before any field is read, so mapping throws
            // InvalidOperationException once the connection has been closed, even though only the
            // Fields passed in are used.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "CreateEntityFromFields"));
            }

            CoverPageData coverPageData = new CoverPageData();

            // JobID is cast straight to int, so a Null in that column throws InvalidCastException
            // instead of producing a default.
            coverPageData.JobId = (int)f[JobIdFieldName].Value;
            // Convert.ToBoolean accepts a boolean and also numeric values, where any non-zero
            // number means true. For example, -1 gives true and 0 gives false.
            coverPageData.Is11x17 = Convert.ToBoolean(f[Is11x17FieldName].Value);
            // Text and memo columns use "as string". A Null read from the database arrives as
            // DBNull, which is not a string, so the property becomes null rather than throwing.
            coverPageData.ProjectNameHeader1 = f[ProjectNameHeader1FieldName].Value as string;
            coverPageData.ProjectNameHeader2 = f[ProjectNameHeader2FieldName].Value as string;
            coverPageData.ProjectAddrHeader = f[ProjectAddrHeaderFieldName].Value as string;
            coverPageData.GlassShopHeader = f[GlassShopHeaderFieldName].Value as string;
            coverPageData.DrawnBy = f[DrawnByFieldName].Value as string;
            coverPageData.GlazingContractor = f[GlazingContractorFieldName].Value as string;
            coverPageData.Project = f[ProjectFieldName].Value as string;
            // Dates use "as DateTime?" in the same way, so an empty date column gives null. These
            // nullable values are what Insert and Update later hand to DateToDbString.
            coverPageData.Date = f[DateFieldName].Value as DateTime?;
            coverPageData.RevisionDate = f[RevisionDateFieldName].Value as DateTime?;
            coverPageData.ProjectNumber = f[ProjectNumberFieldName].Value as string;
            coverPageData.GeneralContractor = f[GeneralContractorFieldName].Value as string;
            coverPageData.Architect = f[ArchitectFieldName].Value as string;
            coverPageData.NumberOfSheets = f[NumberOfSheetsFieldName].Value as string;
            coverPageData.FrameScheduleHeader = f[FrameScheduleHeaderFieldName].Value as string;
            coverPageData.FrameSchedule = f[FrameScheduleFieldName].Value as string;
            coverPageData.GlassScheduleHeader = f[GlassScheduleHeaderFieldName].Value as string;
            coverPageData.GlassSchedule = f[GlassScheduleFieldName].Value as string;
            coverPageData.LegendsHeader = f[LegendsHeaderFieldName].Value as string;
            coverPageData.Legends = f[LegendsFieldName].Value as string;
            coverPageData.GeneralNotesHeader = f[GeneralNotesHeaderFieldName].Value as string;
            coverPageData.GeneralNotes = f[GeneralNotesFieldName].Value as string;
            coverPageData.ContractNotesHeader = f[ContractNotesHeaderFieldName].Value as string;
            coverPageData.ContractNotes = f[ContractNotesFieldName].Value as string;
            coverPageData.MiscNotesHeader = f[MiscNotesHeaderFieldName].Value as string;
            coverPageData.MiscNotes = f[MiscNotesFieldName].Value as string;
            coverPageData.IndexHeader = f[IndexHeaderFieldName].Value as string;
            coverPageData.Index = f[IndexFieldName].Value as string;
            coverPageData.DoorHardwareHeader = f[DoorHardwareHeaderFieldName].Value as string;
            coverPageData.DoorHardware = f[DoorHardwareFieldName].Value as string;

            return coverPageData;
        }

        public void Update(CoverPageData coverPageData)
        {
            // Same connection guard as Insert, with "Update" formatted into the message.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // Every column is rewritten from the entity, including JobID. JobID is set to the same
            // value the WHERE clause matches, so the key never changes through this method. Any
            // column left out of this list would keep its stored value, while any column listed
            // here is always overwritten, including with null text.
            string query = "UPDATE CoverPage SET " +
                           /*  1 */ $"{JobIdFieldName} = {coverPageData.JobId}, " +
                           /*  2 */ $"{Is11x17FieldName} = {coverPageData.Is11x17}, " +
                           /*  3 */ $"sProjectNameHeader1 = " + EscapedStringWithQuotes(coverPageData.ProjectNameHeader1) + ", " +
                           /*  4 */ $"sProjectNameHeader2 = " + EscapedStringWithQuotes(coverPageData.ProjectNameHeader2) + ", " +
                           /*  5 */ $"mProjectAddrHeader = " + EscapedStringWithQuotes(coverPageData.ProjectAddrHeader) + ", " +
                           /*  6 */ $"mGlassShopHeader = " + EscapedStringWithQuotes(coverPageData.GlassShopHeader) + ", " +
                           /*  7 */ $"sDrawnBy = " + EscapedStringWithQuotes(coverPageData.DrawnBy) + ", " +
                           /*  8 */ $"sGlazingContractor = " + EscapedStringWithQuotes(coverPageData.GlazingContractor) + ", " +
                           /*  9 */ $"mProject = " + EscapedStringWithQuotes(coverPageData.Project) + ", " +
                           /* 10 */ $"dDate = " + DateToDbString(coverPageData.Date) + ", " +
                           /* 11 */ $"dRevisionDate = " + DateToDbString(coverPageData.RevisionDate) + ", " +
                           /* 12 */ $"sProjectNumber = " + EscapedStringWithQuotes(coverPageData.ProjectNumber) + ", " +
                           /* 13 */ $"sGeneralContractor = " + EscapedStringWithQuotes(coverPageData.GeneralContractor) + ", " +
                           /* 14 */ $"sArchitect = " + EscapedStringWithQuotes(coverPageData.Architect) + ", " +
                           /* 15 */ $"sNumberOfSheets = " + EscapedStringWithQuotes(coverPageData.NumberOfSheets) + ", " +
                           /* 16 */ $"sFrameScheduleHeader = " + EscapedStringWithQuotes(coverPageData.FrameScheduleHeader) + ", " +
                           /* 17 */ $"mFrameSchedule = " + EscapedStringWithQuotes(coverPageData.FrameSchedule) + ", " +
                           /* 18 */ $"sGlassScheduleHeader = " + EscapedStringWithQuotes(coverPageData.GlassScheduleHeader) + ", " +
                           /* 19 */ $"mGlassSchedule = " + EscapedStringWithQuotes(coverPageData.GlassSchedule) + ", " +
                           /* 20 */ $"sLegendsHeader = " + EscapedStringWithQuotes(coverPageData.LegendsHeader) + ", " +
                           /* 21 */ $"mLegends = " + EscapedStringWithQuotes(coverPageData.Legends) + ", " +
                           /* 22 */ $"sGeneralNotesHeader = " + EscapedStringWithQuotes(coverPageData.GeneralNotesHeader) + ", " +
                           /* 23 */ $"mGeneralNotes = " + EscapedStringWithQuotes(coverPageData.GeneralNotes) + ", " +
                           /* 24 */ $"sContractNotesHeader = " + EscapedStringWithQuotes(coverPageData.ContractNotesHeader) + ", " +
                           /* 25 */ $"mContractNotes = " + EscapedStringWithQuotes(coverPageData.ContractNotes) + ", " +
                           /* 26 */ $"sMiscNotesHeader = " + EscapedStringWithQuotes(coverPageData.MiscNotesHeader) + ", " +
                           /* 27 */ $"mMiscNotes = " + EscapedStringWithQuotes(coverPageData.MiscNotes) + ", " +
                           /* 28 */ $"sIndexHeader = " + EscapedStringWithQuotes(coverPageData.IndexHeader) + ", " +
                           /* 29 */ $"mIndex = " + EscapedStringWithQuotes(coverPageData.Index) + ", " +
                           /* 30 */ $"sDoorHardwareHeader = " + EscapedStringWithQuotes(coverPageData.DoorHardwareHeader) + ", " +
                           /* 31 */ $"mDoorHardware = " + EscapedStringWithQuotes(coverPageData.DoorHardware) +
                           $" WHERE {JobIdFieldName} = {coverPageData.JobId}";

            // The statement is logged before it runs, as in Insert.
            _logger.Debug(query);
            object recordsAffected;
            Connection.Execute(query, out recordsAffected, -1);
            // Exactly one row must change. A job with no cover page row gives 0 and throws, and so
            // would a job with two matching rows. For example, updating job 42 before Insert was
            // called for it fails here. The statement has already run by the time this check
            // throws.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating CoverPageData record. recordsAffected = {recordsAffected}");
            }
        }
    }
}
