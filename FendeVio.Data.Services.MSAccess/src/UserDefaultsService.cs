/*
 * Reads and writes one settings row per user in the Access table SystemDefaults through the ADODB
 * connection taken from the provider at construction. FindOne looks a user up by id and, when no
 * row comes back, builds an entity that carries only the user id and saves it through Insert, so a
 * first read can also write. Insert and Update build their SQL as text from the column-name
 * constants and the entity's values, and both also store a JSON serialization of the whole entity
 * in the JsonData column. When a row becomes an entity, CreateEntityFromFields prefers that JSON
 * and only falls back to reading the individual columns in ReadItTheOldWay when it is blank.
 * Insert and Update both refuse a missing or closed connection and both throw unless exactly one
 * row is affected.
 */
using System;
using Newtonsoft.Json;
using log4net;
using ADODB;
using _Connection = ADODB._Connection;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Fetches and stores instances to and from the database.
    /// </summary>
    [ComVisible(true)]
    [Guid("15F48A32-8DA9-4788-B045-3B196DB37DE9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IUserDefaultsService))]
    public class UserDefaultsService : AdoEntityServiceBase<Entities.UserDefaults>, IUserDefaultsService
    {
        #region Fields

        /// <summary>
        /// One row per user, keyed by UserID. The numbered comments give each column's position in
        /// the insert list.
        /// </summary>
        private const string SystemDefaultTableName = "SystemDefaults";

        /// <summary>
        /// These names go into Insert and Update without brackets, which works only while each one
        /// stays a plain identifier. Insert writes every numbered column, while Update and
        /// ReadItTheOldWay touch only some of them.
        /// </summary>
        private const string AddToStockFieldName = "pAddToStock";            // 0
        private const string SawCutAllowanceFieldName = "pSawCutAllowance";       // 1
        private const string AddToArchFieldName = "pAddToArch";               // 2
        private const string MetalSurchargeRateFieldName = "pDefMetalSurchargeRate";           // 3
        private const string DefGlassSurchargeRateFieldName = "pDefGlassSurchargeRate";        // 4
        private const string MetalMarkupRateFieldName = "pDefStockMarkupRate";                // 5
        private const string DoorMarkupRateFieldName = "pDefDoorMarkupRate";                  // 6
        private const string MiscPartsMarkupRateFieldName = "pDefMiscPartsMarkupRate";        // 7
        private const string GlassMarkupRateFieldName = "pDefGlassMarkupRate";                // 8
        private const string LaborMarkupRateFieldName = "pDefLaborMarkupRate";                // 9
        private const string OtherCostsMarkupRateFieldName = "pDefOtherCostsMarkupRate";      // 10
        private const string MetalTaxRateFieldName = "pDefStockTaxRate";     // 11
        private const string DoorTaxRateFieldName = "pDefDoorTaxRate";       // 12
        private const string MiscPartsTaxRateFieldName = "pDefMiscPartsTaxRate";       // 13
        private const string GlassTaxRateFieldName = "pDefGlassTaxRate";     // 14
        private const string LaborTaxRateFieldName = "pDefLaborTaxRate";     // 15
        private const string OtherCostsTaxRateFieldName = "pDefOtherCostsTaxRate";     // 16
        private const string StockLengthCalcFieldName = "bStockLengthCalc";  // 17
        private const string UseMetricFieldName = "bUseMetric";              // 18
        private const string ShowFeetFieldName = "bShowFeet";                // 19
        private const string ImperialAccuracyFieldName = "iImperialAccuracy";       // 20
        private const string OneElevPerSheetFieldName = "bOneElevPerSheet";         // 21
        private const string MaxElevPerSheetFieldName = "bMaxElevPerSheet";         // 22
        private const string OneDetailPerSheetFieldName = "bOneDetailPerSheet";       // 23
        private const string MaxDetailPerSheetFieldName = "bMaxDetailPerSheet";       // 24
        private const string LandscapeFieldName = "bLandscape";                   // 25
        private const string DwgFieldName = "bDwg";                         // 26
        private const string OpenLastJobFieldName = "bOpenLastJob";                 // 27
        /// <summary>
        /// The entity property RoundLastPanel is stored in this column, whose name differs from the
        /// property's.
        /// </summary>
        private const string RoundLastPanelFieldName = "iRoundPanel";       // 28
        private const string CompanyNotesFieldName = "mCompanyNotes";      // 29
        private const string CompanyExclusionsFieldName = "mCompanyExclusions";      // 30      
        /// <summary>
        /// UserID is both a written column and the lookup key. FindOne filters on it, and Update
        /// uses it in its WHERE clause.
        /// </summary>
        private const string UserIdFieldName = "UserID";        // 31
        private const string EditDateFieldName = "dEditDate";        // 32
        private const string SurchargeTaxRateFieldName = "pDefSurchargeTaxRate"; // 33
        /// <summary>
        /// JsonData has no number because Insert appends it after column 33, so its value is also
        /// the last entry in the VALUES list.
        /// </summary>
        private const string JsonDataFieldName = "JsonData";

        #endregion Fields

        #region Methods

        /// <summary>
        /// The provider is used only here: its connection reference is copied once. Its state is
        /// checked later, when Insert or Update runs, not at construction. A null provider fails at
        /// this point with a NullReferenceException.
        /// </summary>
        public UserDefaultsService(IMasterConnectionProvider provider)
            : base(LogManager.GetLogger("UserDefaultsService"))
        {
            Connection = provider.Connection;
        }

        /// <summary>
        /// Never returns null. When the user has no row, a row with default values is inserted and
        /// returned. Reading settings can therefore write to the database.
        /// </summary>
        public Entities.UserDefaults FindOne(int userId)
        {
            // The user id is an int formatted straight into the text. For example, user 7 gives
            // SELECT * FROM [SystemDefaults] WHERE [UserID] = 7.
            var sql =
                string.Format("SELECT * FROM [{0}] WHERE [{1}] = {2}", SystemDefaultTableName, UserIdFieldName,
                    userId);
            // A null result is taken to mean the user has no row yet. Unlike Insert, FindOne makes
            // no connection check of its own before querying.
            var record = FindOneWithQuery(sql);
            if (record == null)
            {
                // Only UserId is set, so every other value is whatever the entity type defaults
                // to.
                record = new Entities.UserDefaults
                {
                    UserId = userId,
                };
                // Insert stores EditDate exactly as it is on the new entity, which at this point
                // is the entity type's default, because only UserId was set. If the connection is
                // closed or the insert fails, Insert's exception leaves FindOne and no record is
                // returned.
                Insert(record);
            }
            // In the insert case the returned object is the one built in memory above, not a row
            // read back from the table.
            return record;
        }

        /// <summary>
        /// Insert a system defaults record into the database.
        /// </summary>
        public void Insert(Entities.UserDefaults systemDefaults)
        {
            // This guard appears in both Insert and Update. The base class's
            // InvalidConnectionErrorMessage receives the operation name through its {0}
            // placeholder.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // Serialized before the SQL is built, so the JSON column holds the entity exactly as
            // it was passed in.
            var jsonData = JsonConvert.SerializeObject(systemDefaults);
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("INSERT INTO ");
            // The column list and the VALUES list must stay in the same order and have the same
            // length. Adding a column means adding it at the same position in both.
            stringBuilder.Append(SystemDefaultTableName + " (");
            // Each column name is followed by ", " except the last, which is followed by ") VALUES
            // (". Moving or removing a column means keeping that separator pattern intact.
            stringBuilder.Append(AddToStockFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(SawCutAllowanceFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(AddToArchFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MetalSurchargeRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(DefGlassSurchargeRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MetalMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(DoorMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MiscPartsMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(GlassMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(LaborMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(OtherCostsMarkupRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MetalTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(DoorTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MiscPartsTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(GlassTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(LaborTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(OtherCostsTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(StockLengthCalcFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(UseMetricFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(ShowFeetFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(ImperialAccuracyFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(OneElevPerSheetFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MaxElevPerSheetFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(OneDetailPerSheetFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(MaxDetailPerSheetFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(LandscapeFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(DwgFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(OpenLastJobFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(RoundLastPanelFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(CompanyNotesFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(CompanyExclusionsFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(UserIdFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(EditDateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(SurchargeTaxRateFieldName);
            stringBuilder.Append(", ");
            stringBuilder.Append(JsonDataFieldName);     
            // The values that follow match the columns one to one. The count is 35: the numbered
            // columns 0 to 33, then JsonData.
            stringBuilder.Append(") VALUES (");
            // Rates are appended in the invariant culture and booleans with their default string
            // conversion; neither is quoted. Only text and the date go through the quoting helpers.
            stringBuilder.Append(systemDefaults.AddToStock.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.SawCutAllowance.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.AddToArch.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MetalSurchargeRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.GlassSurchargeRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MetalMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.DoorMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MiscPartsMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.GlassMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.LaborMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.OtherCostsMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MetalTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.DoorTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MiscPartsTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.GlassTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.LaborTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.OtherCostsTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            // StringBuilder.Append(bool) writes True or False regardless of culture, so the
            // boolean settings reach the SQL as those bare words.
            stringBuilder.Append(systemDefaults.StockLengthCalc);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.UseMetric);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.ShowFeet);
            stringBuilder.Append(", ");
            // The short and int settings use Append's default formatting. For example, an
            // ImperialAccuracy of -4 is written as -4.
            stringBuilder.Append(systemDefaults.ImperialAccuracy);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.OneElevPerSheet);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MaxElevPerSheet);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.OneDetailPerSheet);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.MaxDetailPerSheet);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.Landscape);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.Dwg);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.OpenLastJob);
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.RoundLastPanel);
            stringBuilder.Append(", ");
            // Free text goes through the base class's quoting helper, the same way as the JSON
            // below.
            stringBuilder.Append(EscapedStringWithQuotes(systemDefaults.CompanyNotes));
            stringBuilder.Append(", ");
            stringBuilder.Append(EscapedStringWithQuotes(systemDefaults.CompanyExclusions));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.UserId);
            stringBuilder.Append(", ");
            // Insert does not stamp the current time. The caller's EditDate is stored as given,
            // whereas Update always writes the time of the update.
            stringBuilder.Append(DateToDbString(systemDefaults.EditDate));
            stringBuilder.Append(", ");
            stringBuilder.Append(systemDefaults.SurchargeTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.Append(", ");
            // The serialized JSON is a string literal inside the statement, so it must pass
            // through the same quoting helper as the text columns.
            stringBuilder.Append(EscapedStringWithQuotes(jsonData));
            stringBuilder.Append(")");

            object outParameter;
            // adCmdUnspecified leaves the provider to work out the command type. The out parameter
            // receives the number of rows the statement affected.
            Connection.Execute(stringBuilder.ToString(), out outParameter, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
            // This is an unbox, so it succeeds only when the out value is a boxed int. Any other
            // boxed type throws InvalidCastException before the row-count check runs.
            int recordsAffected = (int)outParameter;
            // A failed insert is reported as a plain Exception. When FindOne runs this insert, the
            // failure reaches FindOne's caller.
            if (recordsAffected != 1)
            {
                throw new Exception("Failed to insert systemDefaults into the database.");
            }
        }

        /// <summary>
        /// Rows that carry JSON are restored entirely from it. The individual columns of those rows
        /// are never read, so their values do not matter for those rows.
        /// </summary>
        protected override Entities.UserDefaults CreateEntityFromFields(Fields f)
        {
            // The as cast turns a DBNull or non-string value into null. A NULL, empty or
            // whitespace-only JsonData therefore sends the row to ReadItTheOldWay.
            var jsonValue = f[JsonDataFieldName].Value as String;
            if (!string.IsNullOrWhiteSpace(jsonValue))
            {
                // Invariant culture is used so culture-sensitive values in the JSON parse the same
                // way on every machine.
                var json = JsonConvert.DeserializeObject<Entities.UserDefaults>(jsonValue,
                    new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture });
                // Every property comes from the JSON, including UserId and EditDate. Malformed
                // JSON throws instead of falling back to the columns, and the JSON text null
                // deserializes to a null entity that is returned as is.
                return json;
            }
            // Rows written by this class's Insert or Update always carry JSON, so this branch
            // serves only rows whose JsonData column was left blank.
            return ReadItTheOldWay(f);
        }
      

        /// <summary>
        /// Used only for rows with blank or NULL JSON. Each column that is NULL or of an unexpected
        /// type falls back to a fixed default.
        /// </summary>
        private static Entities.UserDefaults ReadItTheOldWay(Fields f)
        {
            // Any property not assigned below keeps the value the entity's constructor gives it.
            // Those properties are AddToStock, DoorMarkupRate, DoorTaxRate, StockLengthCalc,
            // UseMetric, the four per-sheet flags and Landscape.
            var entity = new Entities.UserDefaults();
            // The sawcut allowance falls back to 0.125 rather than 0. Most other rates fall back
            // to 0.
            entity.SawCutAllowance = (f[SawCutAllowanceFieldName].Value as float?) ?? 0.125F;
            // Each float? cast matches only a boxed float, so a NULL column falls back to 0. For
            // example, a NULL pAddToArch gives AddToArch = 0.
            entity.AddToArch = ((f[AddToArchFieldName].Value as float?) ?? 0);
            entity.MetalSurchargeRate = ((f[MetalSurchargeRateFieldName].Value as float?) ?? 0);
            entity.GlassSurchargeRate = ((f[DefGlassSurchargeRateFieldName].Value as float?) ?? 0);
            entity.MetalMarkupRate = ((f[MetalMarkupRateFieldName].Value as float?) ?? 0);
            entity.GlassMarkupRate = ((f[GlassMarkupRateFieldName].Value as float?) ?? 0);
            entity.LaborMarkupRate = ((f[LaborMarkupRateFieldName].Value as float?) ?? 0);
            entity.OtherCostsMarkupRate = ((f[OtherCostsMarkupRateFieldName].Value as float?) ?? 0);
            entity.MetalTaxRate = ((f[MetalTaxRateFieldName].Value as float?) ?? 0);
            entity.GlassTaxRate = ((f[GlassTaxRateFieldName].Value as float?) ?? 0);
            entity.LaborTaxRate = ((f[LaborTaxRateFieldName].Value as float?) ?? 0);
            entity.OtherCostsTaxRate = ((f[OtherCostsTaxRateFieldName].Value as float?) ?? 0);
            entity.ShowFeet = ((f[ShowFeetFieldName].Value as bool?) ?? false);
            // The fallbacks -4 for accuracy and true for Dwg differ from the zero and false used
            // elsewhere. Keep them if you change this method.
            entity.ImperialAccuracy = ((f[ImperialAccuracyFieldName].Value as short?) ?? -4);
            entity.Dwg = ((f[DwgFieldName].Value as bool?) ?? true);
            entity.OpenLastJob = ((f[OpenLastJobFieldName].Value as bool?) ?? false);
            // RoundLastPanel and ImperialAccuracy are read as short, so their columns must come
            // back as 16-bit integers to be used.
            entity.RoundLastPanel = ((f[RoundLastPanelFieldName].Value as short?) ?? 0);
            // A NULL text column gives null here, not an empty string, because the null fallback
            // adds nothing to the cast.
            entity.CompanyNotes = ((f[CompanyNotesFieldName].Value as string) ?? null);
            entity.CompanyExclusions = ((f[CompanyExclusionsFieldName].Value as string) ?? null);
            // Each "as" cast requires an exact runtime type. A column returned as another numeric
            // type, for example a double instead of a float, reads as its default, not as a
            // converted value.
            entity.UserId = ((f[UserIdFieldName].Value as int?) ?? 0);
            // A NULL edit date reads as the current time, so the value differs on each read.
            entity.EditDate = ((f[EditDateFieldName].Value as DateTime?) ?? DateTime.Now);
            // These three assignments are placed out of column order. Order has no effect here,
            // because each line reads its own named field and sets its own property.
            entity.SurchargeTaxRate = ((f[SurchargeTaxRateFieldName].Value as float?) ?? 0);
            entity.MiscPartsMarkupRate = ((f[MiscPartsMarkupRateFieldName].Value as float?) ?? 0);
            entity.MiscPartsTaxRate = ((f[MiscPartsTaxRateFieldName].Value as float?) ?? 0);
            return entity;
        }

        /// <summary>
        /// Matches rows by UserID, not by a row id. The row must already exist, because Update
        /// never inserts one.
        /// </summary>
        public void Update(Entities.UserDefaults systemDefaults)
        {
            // The connection check runs before anything is serialized or changed, so a closed
            // connection leaves the entity untouched.
            if (Connection == null || Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed)
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // The edit time is captured once. The same value goes into the SQL, the JSON and, after
            // success, onto the entity.
            var editDatePreviousValue = DateTime.Now;
            // editDatePreviousValue holds the new edit time, while editDateBeforeUpdate holds the
            // entity's old value. The entity is changed only briefly, so that the JSON carries the
            // new time.
            var editDateBeforeUpdate = systemDefaults.EditDate;
            systemDefaults.EditDate = editDatePreviousValue;
            var jsonData = JsonConvert.SerializeObject(systemDefaults);
            // Restoring the old value here means that, if the statement or the row-count check
            // throws, the caller's entity keeps its old EditDate.
            systemDefaults.EditDate = editDateBeforeUpdate;
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("UPDATE ");
            stringBuilder.Append(SystemDefaultTableName);
            stringBuilder.Append(" SET ");
            // The SET list covers the same columns that ReadItTheOldWay reads. AddToStock, the
            // door rates, StockLengthCalc, UseMetric, the per-sheet flags and Landscape keep their
            // inserted column values, and their current values are stored only in JsonData.
            stringBuilder.Append(SawCutAllowanceFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.SawCutAllowance.ToString(CultureInfo.InvariantCulture));
            // AppendLine only adds line breaks inside the statement. The SQL still parses as one
            // statement.
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(AddToArchFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.AddToArch.ToString(CultureInfo.InvariantCulture));
            // Unlike Insert, each pair here names its own column, so the order of pairs does not
            // matter. Each pair is followed by a comma and a line break, except the last one.
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(MetalSurchargeRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.MetalSurchargeRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(DefGlassSurchargeRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.GlassSurchargeRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(MetalMarkupRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.MetalMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(MiscPartsMarkupRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.MiscPartsMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(GlassMarkupRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.GlassMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(LaborMarkupRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.LaborMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(OtherCostsMarkupRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.OtherCostsMarkupRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(MetalTaxRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.MetalTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(MiscPartsTaxRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.MiscPartsTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(GlassTaxRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.GlassTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(LaborTaxRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.LaborTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(OtherCostsTaxRateFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.OtherCostsTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(ShowFeetFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.ShowFeet);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(ImperialAccuracyFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.ImperialAccuracy);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(DwgFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.Dwg);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(OpenLastJobFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.OpenLastJob);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(RoundLastPanelFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.RoundLastPanel);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(CompanyNotesFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(EscapedStringWithQuotes(systemDefaults.CompanyNotes));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(CompanyExclusionsFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(EscapedStringWithQuotes(systemDefaults.CompanyExclusions));
            stringBuilder.AppendLine(", ");
            // UserID is set to the same value the WHERE clause matches on, so this pair writes
            // back the number the row already has.
            stringBuilder.Append(UserIdFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(systemDefaults.UserId);
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(EditDateFieldName);
            stringBuilder.Append(" = ");
            // The SQL gets the new time captured above, not the entity's current EditDate.
            stringBuilder.Append(DateToDbString(editDatePreviousValue));
            stringBuilder.AppendLine(", ");
            stringBuilder.Append(SurchargeTaxRateFieldName);
            stringBuilder.Append(" = ");
            // The JSON column is rewritten on every update, so later reads use this JSON rather
            // than the separate columns.
            stringBuilder.Append(systemDefaults.SurchargeTaxRate.ToString(CultureInfo.InvariantCulture));
            stringBuilder.AppendLine(", ");
            // JsonData is the last pair, so it is followed by a space instead of a comma before
            // the WHERE keyword.
            stringBuilder.Append(JsonDataFieldName);
            stringBuilder.Append(" = ");
            stringBuilder.Append(EscapedStringWithQuotes(jsonData));
            stringBuilder.AppendLine(" ");
            stringBuilder.AppendLine("WHERE ");
            // The id is formatted directly into the text. For example, user 7 ends the statement
            // with WHERE [UserID] = 7.
            stringBuilder.AppendLine(string.Format("[{0}] = {1}", UserIdFieldName, systemDefaults.UserId));
          
            object outParameter;
            // Both the out parameter and the cast that follows behave as they do in Insert: the
            // count arrives as a boxed int.
            Connection.Execute(stringBuilder.ToString(), out outParameter, (int)ADODB.CommandTypeEnum.adCmdUnspecified);
            int recordsAffected = (int)outParameter;
            // When several rows share the UserID, all of them are updated before this check
            // throws.
            if (recordsAffected != 1)
            {
                // The message includes the affected count. For example, a user with no row reports
                // 0, and the entity's EditDate is left at its old value.
                throw new Exception(
                    string.Format("Issue updating {0} record. recordsAffected = {1}", "UserDefaults", outParameter));
            }
            // Set only after the update is confirmed, so a failed update leaves the entity's
            // EditDate unchanged.
            systemDefaults.EditDate = editDatePreviousValue;
        }

        #endregion Methods
    }
}
