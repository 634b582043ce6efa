/*
 * Reads and writes job records in the JobSummary table of an Access database through an ADO
 * connection, as a COM-visible service. Each write method builds one SQL statement as text from
 * the column-name constants and the model's values, logs it, runs it on the shared Connection and
 * checks how many rows it touched. Reads go through the base class query helpers, which use this
 * class's CreateEntityFromFields override to turn each row into a JobModel. Connection comes from
 * the provider constructor, and most writers refuse to run while it is null or closed. The update
 * methods stamp dEditDate with the current time and copy that time back onto the model only after
 * the row count check passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using log4net;
using Newtonsoft.Json;
using FendeVio.Entities;
using FendeVio.Utilities;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM clients get IJobService as the default interface, because ClassInterfaceType.None turns
    /// off the automatically generated class interface. The fixed Guid keeps the class identity the
    /// same across builds, so registered clients keep finding it. Rows go to and from JobModel, and
    /// the Fields-to-model mapping is supplied by the CreateEntityFromFields override.
    /// </summary>
    [ComVisible(true)]
    [Guid("97520657-cca5-4343-9aa1-9ed1e7e6db37")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IJobService))]
    public class JobService : AdoEntityServiceBase<JobModel>, IJobService
    {
        /// <summary>
        /// Table name used by every statement in this class. Some queries also write the literal
        /// [JobSummary], so a rename has to change both places.
        /// </summary>
        private const string JobTableName = "JobSummary";

        /// <summary>
        /// Column names exactly as they appear in the table. The model property filled from a
        /// column can have a different name: iCuts feeds TotalCuts, pTotalManUnits feeds
        /// TotalManHours and pOtherCostsTaxRate feeds OtherTaxRate.
        /// </summary>
        private const string JobIdFieldName = "JobID";
        /// <summary>
        /// Insert writes this column but Update does not, so Update leaves a job's customer as it
        /// was.
        /// </summary>
        private const string CustomerIdFieldName = "JobCustID";
        private const string ContractorIdFieldName = "ContractorID";
        private const string ArchitectIdFieldName = "ArchitectID";
        private const string JobNameFieldName = "sJobName";
        /// <summary>
        /// Like JobCustID, this column is written only by Insert, and the Update methods never
        /// change it.
        /// </summary>
        private const string StatusFieldName = "sStatus";
        private const string EstimatorFieldName = "sEstimator";
        private const string EstimatorPhoneFieldName = "sEstimatorPhone";
        private const string EstimatorEmailFieldName = "sEstimatorEmail";
        /// <summary>
        /// Insert does not write cGlassTotal, cStockTotal, cDoorTotal, cMiscPartsTotal,
        /// cLaborTotal, the area, perimeter, joint, cut or man-unit columns, so a new row gets the
        /// table defaults for them until Update writes them.
        /// </summary>
        private const string GlassTotalFieldName = "cGlassTotal";
        private const string StockTotalFieldName = "cStockTotal";
        private const string DoorTotalFieldName = "cDoorTotal";
        private const string MiscPartsTotalFieldName = "cMiscPartsTotal";
        private const string AddToMaterialFieldName = "cAddToMaterial";
        private const string LaborTotalFieldName = "cLaborTotal";
        private const string SubcontractorCostsFieldName = "cSubcontractorCosts";
        private const string OtherCostsFieldName = "cOtherCosts";
        private const string RentalCostsFieldName = "cRentalCosts";
        private const string AddToLaborFieldName = "cAddToLabor";
        private const string JobAreaFieldName = "pJobArea";
        private const string JobPerimeterFieldName = "pJobPerimeter";
        /// <summary>
        /// CreateEntityFromFields reads this column as a short, so a stored value of any other type
        /// maps to 0.
        /// </summary>
        private const string ElevCountFieldName = "iElevCount";
        private const string TotalJointsFieldName = "iTotalJoints";
        private const string CutsFieldName = "iCuts";
        private const string TotalManUnitsFieldName = "pTotalManUnits";
        /// <summary>
        /// Dates go through DateToDbString in every statement that writes them, both here and for
        /// dEditDate.
        /// </summary>
        private const string BidDateFieldName = "dBidDate";
        private const string SectionBidFieldName = "mSectionBid";
        private const string ExclusionsFieldName = "mExclusions";
        private const string NotesFieldName = "mNotes";
        private const string HighYieldOptimizeFieldName = "bHighYieldOptimize";
        private const string HoldFieldName = "bHold";
        private const string Job1ColorFieldName = "bJob1Color";
        private const string MetalSurchargeRateFieldName = "pMetalSurchargeRate";
        private const string GlassSurchargeRateFieldName = "pGlassSurchargeRate";
        private const string SurchargeTaxRateFieldName = "pSurchargeTaxRate";
        private const string StockMarkupRateFieldName = "pStockMarkupRate";
        private const string MiscPartsMarkupRateFieldName = "pMiscPartsMarkupRate";
        private const string DoorMarkupRateFieldName = "pDoorMarkupRate";
        private const string GlassMarkupRateFieldName = "pGlassMarkupRate";
        private const string OtherMarkupRateFieldName = "pOtherMarkupRate";
        private const string LaborMarkupRateFieldName = "pLaborMarkupRate";
        private const string StockTaxRateFieldName = "pStockTaxRate";
        private const string DoorTaxRateFieldName = "pDoorTaxRate";
        private const string MiscPartsTaxRateFieldName = "pMiscPartsTaxRate";
        private const string GlassTaxRateFieldName = "pGlassTaxRate";
        private const string LaborTaxRateFieldName = "pLaborTaxRate";
        private const string OtherCostsTaxRateFieldName = "pOtherCostsTaxRate";
        private const string UserIdFieldName = "UserID";
        private const string LastModifiedFieldName = "dEditDate";
        private const string LockedByUidFieldName = "sLockedByUid";
        /// <summary>
        /// Holds JSON text. XAttributes is serialized into it on write and deserialized from it on
        /// read.
        /// </summary>
        private const string AttributesFieldName = "xAttributes";
        private const string DefaultFinishFieldName = "DefaultFinish";
        /// <summary>
        /// Holds JobSettings as JSON text, handled the same way as xAttributes.
        /// </summary>
        private const string SettingsFieldName = "Settings";
        /// <summary>
        /// The five override columns are nullable decimals. NULL means no override, while the
        /// matching total columns read as 0 when NULL.
        /// </summary>
        private const string StockTotalOverrideFieldName = "StockTotalOverride";
        private const string DoorTotalOverrideFieldName = "DoorTotalOverride";
        /// <summary>
        /// The column name here is MiscTotalOverride, which differs from the constant's name. Any
        /// SQL written by hand must use the column name.
        /// </summary>
        private const string MiscPartsTotalOverrideFieldName = "MiscTotalOverride";
        private const string GlassTotalOverrideFieldName = "GlassTotalOverride";
        private const string JobLaborOverrideFieldName = "JobLaborOverride";
        #region IJobRepository Implementation

        /// <summary>
        /// Constructor for code that creates the service directly. It takes its ADO connection from
        /// the provider.
        /// </summary>
        public JobService(
            IVendorConnectionProvider provider
        )
            : base(LogManager.GetLogger("JobService"))
        {
            // Only the connection reference held at construction is kept. If the provider later
            // replaces its Connection, this service does not see the change.
            Connection = provider.Connection;
        }

        /// <summary>
        /// Public parameterless constructor, which COM activation needs. Connection stays unset, so
        /// Insert, Update, UpdateNotes and UpdateEditableJobSummaryFields throw
        /// InvalidOperationException until it is assigned.
        /// </summary>
        public JobService()
            : base(LogManager.GetLogger("JobService"))
        {

        }
        /// <summary>
        /// Adds a new JobSummary row from the model, then puts the new identity value into job.Id.
        /// dEditDate comes from job.LastModified, not from the clock, so the caller controls the
        /// stamp on a new row.
        /// </summary>
        public void Insert(JobModel job)
        {
            // This runs before any SQL is built, so a null or closed connection fails with a clear
            // message naming the operation instead of an ADO error. The state is compared as an
            // int because Connection.State returns one.
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // The column list and the VALUES list must stay in the same order. There are 42
            // entries on each side, and the values are matched purely by position, so a column
            // added to one list and not the other shifts every later value into the wrong column.
            var expression = new StringBuilder();
            expression.Append("INSERT INTO ");
            expression.Append(JobTableName);
            expression.Append(" (");
            expression.Append(CustomerIdFieldName);
            expression.Append(", ");
            expression.Append(ContractorIdFieldName);
            expression.Append(", ");
            expression.Append(ArchitectIdFieldName);
            expression.Append(", ");
            expression.Append(JobNameFieldName);
            expression.Append(", ");
            expression.Append(StatusFieldName);
            expression.Append(", ");
            expression.Append(EstimatorFieldName);
            expression.Append(", ");
            expression.Append(EstimatorPhoneFieldName);
            expression.Append(", ");
            expression.Append(EstimatorEmailFieldName);
            expression.Append(", ");
            expression.Append(AddToMaterialFieldName);
            expression.Append(", ");
            expression.Append(SubcontractorCostsFieldName);
            expression.Append(", ");
            expression.Append(OtherCostsFieldName);
            expression.Append(", ");
            expression.Append(RentalCostsFieldName);
            expression.Append(", ");
            expression.Append(AddToLaborFieldName);
            expression.Append(", ");
            expression.Append(ElevCountFieldName);
            expression.Append(", ");
            expression.Append(BidDateFieldName);
            expression.Append(", ");
            expression.Append(SectionBidFieldName);
            expression.Append(", ");
            expression.Append(ExclusionsFieldName);
            expression.Append(", ");
            expression.Append(NotesFieldName);
            expression.Append(", ");
            expression.Append(MetalSurchargeRateFieldName);
            expression.Append(", ");
            expression.Append(GlassSurchargeRateFieldName);
            expression.Append(", ");
            expression.Append(SurchargeTaxRateFieldName);
            expression.Append(", ");
            expression.Append(StockMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(MiscPartsMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(DoorMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(GlassMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(OtherMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(LaborMarkupRateFieldName);
            expression.Append(", ");
            expression.Append(StockTaxRateFieldName);
            expression.Append(", ");
            expression.Append(DoorTaxRateFieldName);
            expression.Append(", ");
            expression.Append(MiscPartsTaxRateFieldName);
            expression.Append(", ");
            expression.Append(GlassTaxRateFieldName);
            expression.Append(", ");
            expression.Append(LaborTaxRateFieldName);
            expression.Append(", ");
            expression.Append(OtherCostsTaxRateFieldName);
            expression.Append(", ");
            expression.Append(StockTotalOverrideFieldName);
            expression.Append(", ");
            expression.Append(DoorTotalOverrideFieldName);
            expression.Append(", ");
            expression.Append(MiscPartsTotalOverrideFieldName);
            expression.Append(", ");
            expression.Append(GlassTotalOverrideFieldName);
            expression.Append(", ");
            expression.Append(JobLaborOverrideFieldName);
            expression.Append(", ");
            expression.Append(DefaultFinishFieldName);
            expression.Append(", ");
            expression.Append(LastModifiedFieldName);
            expression.Append(", ");
            expression.Append(AttributesFieldName);
            expression.Append(", ");
            expression.Append(SettingsFieldName);
            expression.Append(") VALUES (");
            // The IDs are appended as plain numbers. A model with unset IDs writes 0 into
            // JobCustID, ContractorID and ArchitectID, not NULL.
            expression.Append(job.CustomerId);
            expression.Append(", ");
            expression.Append(job.ContractorId);
            expression.Append(", ");
            expression.Append(job.ArchitectId);
            expression.Append(", ");
            // String values are quoted and escaped by the base helper before they go into the SQL
            // text.
            expression.Append(EscapedStringWithQuotes(job.Name));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.Status));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.Estimator));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.EstimatorPhone));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.EstimatorEmail));
            expression.Append(", ");
            // Invariant culture keeps the decimal point a period inside the SQL. For example,
            // 1234.5m becomes "1234.5". Under a culture that uses a comma it would become
            // "1234,5", which the comma-separated VALUES list would read as two values.
            expression.Append(job.AddToMaterial.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.SubcontractorCosts.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.OtherCosts.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.RentalCosts.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.AddToLabor.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.ElevationCount);
            expression.Append(", ");
            // BidDate is nullable on the model, and it is converted to date text by the base
            // helper.
            expression.Append(DateToDbString(job.BidDate));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.SectionBid));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.Exclusions));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.Notes));
            expression.Append(", ");
            expression.Append(job.MetalSurchargeRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.GlassSurchargeRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.SurchargeTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.StockMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.MiscPartsMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.DoorMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.GlassMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.OtherMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.LaborMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.StockTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.DoorTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.MiscPartsTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.GlassTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.LaborTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            expression.Append(job.OtherTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.Append(", ");
            // The overrides pass false here, inside the VALUES list. Update passes true for the
            // same values in its SET clause.
            expression.Append(ValueOrNull(job.StockTotalOverride, false));
            expression.Append(", ");
            expression.Append(ValueOrNull(job.DoorTotalOverride, false));
            expression.Append(", ");
            expression.Append(ValueOrNull(job.MiscPartsTotalOverride, false));
            expression.Append(", ");
            expression.Append(ValueOrNull(job.GlassTotalOverride, false));
            expression.Append(", ");
            expression.Append(ValueOrNull(job.JobLaborOverride, false));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(job.DefaultFinish));
            expression.Append(", ");
            // Insert writes the caller's LastModified. The Update methods write DateTime.Now
            // instead.
            expression.Append(DateToDbString(job.LastModified));
            expression.Append(", ");
            // The extra attributes are stored as JSON text. CreateEntityFromFields turns a NULL
            // value back into an empty XAttributes.
            expression.Append(EscapedStringWithQuotes(JsonConvert.SerializeObject(job.XAttributes)));
            expression.Append(", ");
            expression.Append(EscapedStringWithQuotes(JsonConvert.SerializeObject(job.Settings)));
            expression.Append(")");

            var commandText = expression.ToString();
            // The full statement is logged at debug level before it runs, which makes a failing
            // statement easy to reproduce.
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);
            // Anything other than exactly one affected row is treated as a failure. Because the
            // exception is thrown first, job.Id is left untouched when the insert did not take.
            if ((int) recordsAffected != 1)
            {
                throw new Exception("Failed to insert job into the database.");
            }
            // The base class helper reads the identity value on the same Connection, right after
            // the insert, and stores it as the model's Id.
            job.Id = GetLastIdentity();
        }

        /// <summary>
        /// Returns the JobID of one row of JobSummary, or 0 when the table is empty. The query has
        /// no ORDER BY, so it asks for any single row, not the lowest ID. Callers can treat 0 as
        /// "no jobs", since DeleteById also rejects IDs of 0 or less.
        /// </summary>
        public int FindFirstJobId()
        {
            // The client-side, static, read-only cursor loads the result into memory, so EOF and
            // Fields can be read straight after Open.
            var r = new Recordset { CursorLocation = CursorLocationEnum.adUseClient };
            var sql = "SELECT TOP 1 [JobID] FROM [JobSummary]";
            _logger.Debug(sql);
            r.Open(sql, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            int jobId;
            // An empty table gives EOF at once, and that case returns 0 instead of reading Fields.
            if (!r.EOF)
            {
                // The value is unboxed straight to int, which relies on JobID coming back as a
                // 32-bit integer.
                jobId = (int)r.Fields[JobIdFieldName].Value;
            }
            else
            {
                jobId = 0;
            }
          
            // The recordset is closed before returning, whichever branch ran.
            r.Close();

            return jobId;
        }
        /// <summary>
        /// The jobId is an int, so it goes straight into the WHERE clause with no quoting. The base
        /// helper runs the query and maps the row through CreateEntityFromFields.
        /// </summary>
        public JobModel FindOne(int jobId)
        {
            var sql = "SELECT * FROM [JobSummary] " +
                      $"WHERE [{JobIdFieldName}] = {jobId};";
            return FindOneWithQuery(sql);
        }

        /// <summary>
        /// The name is quoted and escaped before it is concatenated into the query. It must match
        /// sJobName exactly as the database compares text.
        /// </summary>
        public JobModel FindByName(string jobName)
        {
            var sql = "SELECT * FROM [JobSummary] WHERE [sJobName] = " + EscapedStringWithQuotes(jobName) + ";";
            return FindOneWithQuery(sql);
        }

        /// <summary>
        /// Builds a JobModel from the current row. A NULL column comes back as DBNull, and "as T?"
        /// turns it into null. Most numeric fields then fall back to 0 through ??. For example, a
        /// NULL cLaborTotal gives LaborTotal = 0m. A value whose boxed type differs from the one
        /// named in the cast also becomes null, and therefore 0, rather than throwing. JobID alone
        /// is hard-cast, so a missing or differently typed ID throws. Strings, dates and the five
        /// overrides keep null. XAttributes is never left null for a NULL column. Settings is
        /// assigned only when its column has text.
        /// </summary>
        protected override JobModel CreateEntityFromFields(Fields f)
        {
            var result = new JobModel
            {
                Id = (int)f[JobIdFieldName].Value,
                CustomerId = (f[CustomerIdFieldName].Value as int?) ?? default(int),
                ContractorId = (f[ContractorIdFieldName].Value as int?) ?? default(int),
                ArchitectId = (f[ArchitectIdFieldName].Value as int?) ?? default(int),
                Name = f[JobNameFieldName].Value as string,
                Status = f[StatusFieldName].Value as string,
                Estimator = f[EstimatorFieldName].Value as string,
                EstimatorPhone = f[EstimatorPhoneFieldName].Value as string,
                EstimatorEmail = f[EstimatorEmailFieldName].Value as string,
                GlassTotal = (f[GlassTotalFieldName].Value as decimal?) ?? default(decimal),
                StockTotal = (f[StockTotalFieldName].Value as decimal?) ?? default(decimal),
                DoorTotal = (f[DoorTotalFieldName].Value as decimal?) ?? default(decimal),
                MiscPartsTotal = (f[MiscPartsTotalFieldName].Value as decimal?) ?? default(decimal),
                AddToMaterial = (f[AddToMaterialFieldName].Value as decimal?) ?? default(decimal),
                LaborTotal = (f[LaborTotalFieldName].Value as decimal?) ?? default(decimal),
                SubcontractorCosts = (f[SubcontractorCostsFieldName].Value as decimal?) ?? default(decimal),
                OtherCosts = (f[OtherCostsFieldName].Value as decimal?) ?? default(decimal),
                RentalCosts = (f[RentalCostsFieldName].Value as decimal?) ?? default(decimal),
                AddToLabor = (f[AddToLaborFieldName].Value as decimal?) ?? default(decimal),
                JobArea = (f[JobAreaFieldName].Value as float?) ?? default(float),
                JobPerimeter = (f[JobPerimeterFieldName].Value as float?) ?? default(float),
                ElevationCount = (f[ElevCountFieldName].Value as short?) ?? default(short),
                TotalJoints = (f[TotalJointsFieldName].Value as int?) ?? default(int),
                TotalCuts = (f[CutsFieldName].Value as int?) ?? default(int),
                TotalManHours = (f[TotalManUnitsFieldName].Value as float?) ?? default(float),
                BidDate = f[BidDateFieldName].Value as DateTime?,
                SectionBid = f[SectionBidFieldName].Value as string,
                Exclusions = f[ExclusionsFieldName].Value as string,
                Notes = f[NotesFieldName].Value as string,
                MetalSurchargeRate = (f[MetalSurchargeRateFieldName].Value as float?) ?? default(float),
                GlassSurchargeRate = (f[GlassSurchargeRateFieldName].Value as float?) ?? default(float),
                SurchargeTaxRate = (f[SurchargeTaxRateFieldName].Value as float?) ?? default(float),
                StockMarkupRate = (f[StockMarkupRateFieldName].Value as float?) ?? default(float),
                StockTaxRate = (f[StockTaxRateFieldName].Value as float?) ?? default(float),
                MiscPartsMarkupRate = (f[MiscPartsMarkupRateFieldName].Value as float?) ?? default(float),
                MiscPartsTaxRate = (f[MiscPartsTaxRateFieldName].Value as float?) ?? default(float),
                DoorMarkupRate = (f[DoorMarkupRateFieldName].Value as float?) ?? default(float),
                DoorTaxRate = (f[DoorTaxRateFieldName].Value as float?) ?? default(float),
                GlassMarkupRate = (f[GlassMarkupRateFieldName].Value as float?) ?? default(float),
                GlassTaxRate = (f[GlassTaxRateFieldName].Value as float?) ?? default(float),
                OtherMarkupRate = (f[OtherMarkupRateFieldName].Value as float?) ?? default(float),
                OtherTaxRate = (f[OtherCostsTaxRateFieldName].Value as float?) ?? default(float),
                LaborMarkupRate = (f[LaborMarkupRateFieldName].Value as float?) ?? default(float),
                LaborTaxRate = (f[LaborTaxRateFieldName].Value as float?) ?? default(float),
                LastModified = f[LastModifiedFieldName].Value as DateTime?,
                DefaultFinish = f[DefaultFinishFieldName].Value as string,
                StockTotalOverride = f[StockTotalOverrideFieldName].Value as decimal?,
                DoorTotalOverride = f[DoorTotalOverrideFieldName].Value as decimal?,
                MiscPartsTotalOverride = f[MiscPartsTotalOverrideFieldName].Value as decimal?,
                GlassTotalOverride = f[GlassTotalOverrideFieldName].Value as decimal?,
                JobLaborOverride = f[JobLaborOverrideFieldName].Value as decimal?
            };

            // A NULL xAttributes column gives a fresh, empty XAttributes instead of null, so
            // readers of such a row can use the object without a null check.
            var xAttributesJson = f[AttributesFieldName].Value as string;
            if (xAttributesJson == null)
            {
                result.XAttributes = new XAttributes();
            }
            else
            {
                // The culture is fixed to invariant so that numbers inside the JSON parse the same
                // way whatever the machine's culture is. Update serializes with the same setting.
                result.XAttributes = JsonConvert.DeserializeObject<XAttributes>(xAttributesJson, new JsonSerializerSettings{Culture = CultureInfo.InvariantCulture});
            }

            // With no stored Settings text, result.Settings is not assigned and keeps whatever
            // JobModel sets when it is constructed.
            var settingsJson = f[SettingsFieldName].Value as string;
            if (settingsJson != null)
            {
                result.Settings = JsonConvert.DeserializeObject<JobSettings>(settingsJson, new JsonSerializerSettings{Culture = CultureInfo.InvariantCulture});
            }
            return result;
        }

        /// <summary>
        /// Rewrites most columns of an existing row from the model, matched by job.Id. JobCustID
        /// and sStatus are left out of the SET list, so they keep their stored values. The
        /// timestamp is written to dEditDate and copied back to job.LastModified only when exactly
        /// one row changes.
        /// </summary>
        public void Update(JobModel job)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // One timestamp is taken up front so that the value in the row and the value later set
            // on the model are identical.
            var lastModified = DateTime.Now;

            var expression = new StringBuilder();
            expression.Append("UPDATE ");
            expression.Append(JobTableName);
            expression.Append(" SET ");

            // Each assignment ends with ", " plus a line break, apart from the last one before
            // WHERE. Adding a field in the middle needs the trailing comma, and adding one at the
            // end means moving the final separator.
            expression.Append(ContractorIdFieldName);
            expression.Append(" = ");
            expression.Append(job.ContractorId);
            expression.AppendLine(", ");

            expression.Append(ArchitectIdFieldName);
            expression.Append(" = ");
            expression.Append(job.ArchitectId);
            expression.AppendLine(", ");

            expression.Append(JobNameFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Name));
            expression.AppendLine(", ");

            expression.Append(EstimatorFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Estimator));
            expression.AppendLine(", ");

            expression.Append(EstimatorPhoneFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.EstimatorPhone));
            expression.AppendLine(", ");

            expression.Append(EstimatorEmailFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.EstimatorEmail));
            expression.AppendLine(", ");

            expression.Append(GlassTotalFieldName);
            expression.Append(" = ");
            // The computed totals are written here, though Insert does not write them. For
            // example, GlassTotal 980.25m is written as 980.25 whatever the current culture is.
            expression.Append(job.GlassTotal.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(StockTotalFieldName);
            expression.Append(" = ");
            expression.Append(job.StockTotal.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(DoorTotalFieldName);
            expression.Append(" = ");
            expression.Append(job.DoorTotal.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(MiscPartsTotalFieldName);
            expression.Append(" = ");
            expression.Append(job.MiscPartsTotal.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(AddToMaterialFieldName);
            expression.Append(" = ");
            expression.Append(job.AddToMaterial.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(LaborTotalFieldName);
            expression.Append(" = ");
            expression.Append(job.LaborTotal.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(SubcontractorCostsFieldName);
            expression.Append(" = ");
            expression.Append(job.SubcontractorCosts.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(OtherCostsFieldName);
            expression.Append(" = ");
            expression.Append(job.OtherCosts.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(RentalCostsFieldName);
            expression.Append(" = ");
            expression.Append(job.RentalCosts.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(AddToLaborFieldName);
            expression.Append(" = ");
            expression.Append(job.AddToLabor.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(JobAreaFieldName);
            expression.Append(" = ");
            // JobArea and JobPerimeter are floats. Invariant formatting keeps a period as the
            // decimal point, as it does for the decimals.
            expression.Append(job.JobArea.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(JobPerimeterFieldName);
            expression.Append(" = ");
            expression.Append(job.JobPerimeter.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(ElevCountFieldName);
            expression.Append(" = ");
            // ElevationCount is written from the model as it stands. UpdateElevationCount can
            // recompute it from the Elevations table instead.
            expression.Append(job.ElevationCount);
            expression.AppendLine(", ");

            expression.Append(TotalJointsFieldName);
            expression.Append(" = ");
            expression.Append(job.TotalJoints);
            expression.AppendLine(", ");

            expression.Append(CutsFieldName);
            expression.Append(" = ");
            expression.Append(job.TotalCuts);
            expression.AppendLine(", ");

            expression.Append(BidDateFieldName);
            expression.Append(" = ");
            expression.Append(DateToDbString(job.BidDate));
            expression.AppendLine(", ");

            expression.Append(SectionBidFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.SectionBid));
            expression.AppendLine(", ");

            expression.Append(ExclusionsFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Exclusions));
            expression.AppendLine(", ");

            expression.Append(NotesFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Notes));
            expression.AppendLine(", ");

            expression.Append(MetalSurchargeRateFieldName);
            expression.Append(" = ");
            expression.Append(job.MetalSurchargeRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(GlassSurchargeRateFieldName);
            expression.Append(" = ");
            expression.Append(job.GlassSurchargeRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(SurchargeTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.SurchargeTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(StockMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.StockMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(MiscPartsMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.MiscPartsMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(DoorMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.DoorMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(GlassMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.GlassMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(OtherMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.OtherMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(LaborMarkupRateFieldName);
            expression.Append(" = ");
            expression.Append(job.LaborMarkupRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(StockTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.StockTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(DoorTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.DoorTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(MiscPartsTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.MiscPartsTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(GlassTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.GlassTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(LaborTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.LaborTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(OtherCostsTaxRateFieldName);
            expression.Append(" = ");
            expression.Append(job.OtherTaxRate.ToString(CultureInfo.InvariantCulture));
            expression.AppendLine(", ");

            expression.Append(LastModifiedFieldName);
            expression.Append(" = ");
            // The stamp taken at the start of this method is written, not the model's current
            // LastModified.
            expression.Append(DateToDbString(lastModified));
            expression.AppendLine(", ");

            expression.Append(AttributesFieldName);
            expression.Append(" = ");
            // Serialized with invariant culture, matching how CreateEntityFromFields reads the
            // JSON back.
            expression.Append(EscapedStringWithQuotes(JsonConvert.SerializeObject(job.XAttributes, new JsonSerializerSettings{Culture = CultureInfo.InvariantCulture})));
            expression.AppendLine(", ");

            expression.Append(SettingsFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(JsonConvert.SerializeObject(job.Settings, new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture })));
            expression.AppendLine(", ");

            expression.Append(DefaultFinishFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.DefaultFinish));
            expression.AppendLine(", ");

            // Unlike the other SET entries, no " = " is appended between the field name and the
            // ValueOrNull result. The call passes true, whereas Insert passes false for the same
            // values in its VALUES list.
            expression.Append(StockTotalOverrideFieldName);
            expression.Append(ValueOrNull(job.StockTotalOverride, true));
            expression.AppendLine(", ");

            expression.Append(DoorTotalOverrideFieldName);
            expression.Append(ValueOrNull(job.DoorTotalOverride, true));
            expression.AppendLine(", ");

            expression.Append(MiscPartsTotalOverrideFieldName);
            expression.Append(ValueOrNull(job.MiscPartsTotalOverride, true));
            expression.AppendLine(", ");

            expression.Append(GlassTotalOverrideFieldName);
            expression.Append(ValueOrNull(job.GlassTotalOverride, true));
            expression.AppendLine(", ");

            expression.Append(JobLaborOverrideFieldName);
            expression.Append(ValueOrNull(job.JobLaborOverride, true));
            // The last assignment ends with a space instead of a comma, so the SET list closes
            // cleanly before WHERE.
            expression.AppendLine(" ");
            
            expression.AppendLine("WHERE ");
            // The row is matched on job.Id alone. An Id that is not in the table gives 0 affected
            // rows, and the check below turns that into an exception.
            expression.AppendLine($"{JobIdFieldName} = {job.Id}");

            var commandText = expression.ToString();
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);
            // If the count is not 1, the method throws before the model is touched, so
            // job.LastModified still holds its earlier value.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating Job record. recordsAffected = {recordsAffected}");
            }
            // Copied back only after success, so the model matches the dEditDate now in the row.
            job.LastModified = lastModified;
        }

        /// <summary>
        /// Sets iElevCount to the number of Elevations rows whose JobID matches, and stamps
        /// dEditDate with the current time. For example, a job with three elevation rows gets 3,
        /// and one with none gets 0. Callers run it after adding or removing elevations so that the
        /// stored count follows the rows. It does not check the affected row count, so an unknown
        /// jobId changes nothing and raises no error.
        /// </summary>
        public void UpdateElevationCount(int jobId)
        {
            // The count comes from a different table, Elevations, and is filtered on that table's
            // JobID column.
            var countSql = $"SELECT COUNT(ElevID) FROM [Elevations] WHERE JobID = {jobId}";

            var r = new Recordset { CursorLocation = CursorLocationEnum.adUseClient };
            _logger.Debug(countSql);
            r.Open(countSql, Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);

            // COUNT returns a single column, so it is read by index 0 before the recordset is
            // closed. The boxed value is then appended as text into the UPDATE.
            object elevCount = r.Fields[0].Value;
            r.Close();

            var lastModified = DateTime.Now;
            var expression = new StringBuilder();
            expression.Append("UPDATE ");
            expression.Append(JobTableName);
            expression.Append(" SET ");
            expression.Append(ElevCountFieldName);
            expression.Append(" = ");
            expression.Append(elevCount);
            expression.AppendLine(", ");
            expression.Append(LastModifiedFieldName);
            expression.Append(" = ");
            expression.Append(DateToDbString(lastModified));
            // A trailing space, not a comma, ends the SET list before the WHERE clause.
            expression.AppendLine(" ");

            // WHERE statement
            expression.Append($"WHERE [{JobIdFieldName}] = {jobId}");

            // Execute statement
            var commandText = expression.ToString();
            // As in the other writers, the final statement is logged before it runs.
            _logger.Debug(commandText);
            object recordsAffected;
            // recordsAffected is read but not checked here, unlike Update and UpdateNotes.
            Connection.Execute(commandText, out recordsAffected);
        }

        /// <summary>
        /// Writes only mNotes and dEditDate, so a notes edit can be saved without sending the whole
        /// model. On error the message names "Update", the same text Update itself uses.
        /// </summary>
        public void UpdateNotes(JobModel job)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            var lastModified = DateTime.Now;

            var expression = new StringBuilder();
            expression.Append("UPDATE ");
            expression.Append(JobTableName);
            expression.Append(" SET ");
            expression.Append(NotesFieldName);
            expression.Append(" = ");
            // Notes are escaped the same way as in Insert and Update, so the memo text can contain
            // quotes.
            expression.Append(EscapedStringWithQuotes(job.Notes));
            expression.AppendLine(", ");
            expression.Append(LastModifiedFieldName);
            expression.Append(" = ");
            expression.Append(DateToDbString(lastModified));
            expression.AppendLine(" ");
            expression.AppendLine("WHERE ");
            expression.AppendLine($"[{JobIdFieldName}] = {job.Id}");

            var commandText = expression.ToString();
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);
            // The Id must match exactly one row. Otherwise an exception is thrown and
            // job.LastModified is not changed.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating Job record. recordsAffected = {recordsAffected}");
            }
            job.LastModified = lastModified;
        }

        /// <summary>
        /// Saves only the job name, estimator and bid date, plus a fresh dEditDate, for edits made
        /// on the summary. Other columns keep their stored values.
        /// </summary>
        public void UpdateEditableJobSummaryFields(JobModel job)
        {
            if (Connection == null || Connection.State == (int)ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            var lastModified = DateTime.Now;

            var expression = new StringBuilder();
            expression.Append("UPDATE ");
            expression.Append(JobTableName);
            expression.Append(" SET ");
            expression.Append(JobNameFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Name));
            expression.AppendLine(", ");
            expression.Append(EstimatorFieldName);
            expression.Append(" = ");
            expression.Append(EscapedStringWithQuotes(job.Estimator));
            expression.AppendLine(", ");
            expression.Append(BidDateFieldName);
            expression.Append(" = ");
            // A null BidDate is converted by the same base helper that Insert and Update use.
            expression.Append(DateToDbString(job.BidDate));
            expression.AppendLine(", ");

            expression.Append(LastModifiedFieldName);
            expression.Append(" = ");
            expression.Append(DateToDbString(lastModified));
            expression.AppendLine(" ");
            expression.AppendLine("WHERE ");
            expression.AppendLine($"[{JobIdFieldName}] = {job.Id}");

            var commandText = expression.ToString();
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);
            // Exactly one row must change. When it does, the new timestamp is copied onto the
            // model below.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating Job record. recordsAffected = {recordsAffected}");
            }
            job.LastModified = lastModified;
        }

        /// <summary>
        /// Stamps dEditDate with the current time and returns that time, so the caller can keep its
        /// own model in step without reading the row again.
        /// </summary>
        public DateTime UpdateLastModified(int jobId)
        {
            var lastModified = DateTime.Now;

            var expression = new StringBuilder();
            expression.Append("UPDATE ");
            expression.Append(JobTableName);
            expression.Append(" SET ");

            expression.Append(LastModifiedFieldName);
            expression.Append(" = ");
            expression.Append(DateToDbString(lastModified));
            expression.AppendLine(" ");

            expression.AppendLine("WHERE ");
            expression.AppendLine($"[{JobIdFieldName}] = {jobId}");

            var commandText = expression.ToString();
            _logger.Debug(commandText);
            object recordsAffected;
            Connection.Execute(commandText, out recordsAffected);

            // A jobId that matches no row throws, so the returned time always belongs to a row
            // that was actually updated.
            if ((int)recordsAffected != 1)
            {
                throw new Exception($"Issue updating Job record. recordsAffected = {recordsAffected}");
            }

            return lastModified;
        }

        /// <summary>
        /// Loads every job in the table, with no filter and no ordering, and maps each row through
        /// CreateEntityFromFields.
        /// </summary>
        public IEnumerable<JobModel> Find()
        {
            var sql = "SELECT * FROM [JobSummary]";
            return FindManyWithQuery(sql);
        }

        /// <summary>
        /// Removes one JobSummary row by its ID. Only this table is touched, and rows in other
        /// tables that refer to the job, such as Elevations, are not removed here.
        /// </summary>
        public void DeleteById(int id)
        {
            // IDs of 0 or less are rejected before any SQL runs. For example, DeleteById(0) throws
            // ArgumentException, and 0 is also what FindFirstJobId returns for an empty table.
            if (id <= 0)
            {
                throw new ArgumentException($"Cannot delete a job with ID {id}");
            }
            var deleteExpression = $"DELETE FROM [{JobTableName}] WHERE [{JobIdFieldName}] = {id}";

            _logger.Debug(deleteExpression);
            object recordsAffected;
            Connection.Execute(deleteExpression, out recordsAffected);

            // A count of 0 means no row had that ID, and that is reported as an exception rather
            // than ignored.
            if ((int) recordsAffected != 1)
            {
                throw new Exception(string.Format("Attempted to remove the job with ID '{0}' but no record was found in the database.", id));
            }
        }
        #endregion IJobRepository Implementation
    }
}
