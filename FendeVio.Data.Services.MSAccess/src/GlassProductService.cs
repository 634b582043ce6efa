/*
 * Reads and writes glass product rows in an Access table through ADO. Insert and Update build
 * their SQL as text, and reads go through the base class query helpers, which hand each row's
 * Fields to CreateEntityFromFields. Insert and Update both need Connection to be set and open.
 * Each throws when the database reports anything other than exactly one affected row. Insert takes
 * the new key from the database afterwards. Update stamps the current time as the edit date and
 * copies it onto the entity only once the statement has succeeded.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using FendeVio.Entities;
using Connection = ADODB.Connection;
using Field = ADODB.Field;
using Fields = ADODB.Fields;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and no generated class interface, so COM callers reach it
    /// only through the interfaces it implements. Changing the GUID breaks any client registered
    /// against it.
    /// </summary>
    [ComVisible(true)]
    [Guid("BB911B63-A5D1-46BE-826D-A07540FF5601")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GlassProductService : AdoEntityServiceBase<GlassProduct>, IGlassProductService
    {
        /// <summary>
        /// Table and column names are written verbatim into the SQL text and also used as keys into
        /// ADO Fields, so each must match the Access schema exactly.
        /// </summary>
        private const string GlassProductTableName = "Glass";
        private const string GlassIdFieldName = "GlassID";
        private const string DescriptionFieldName = "sDescription";
        private const string ColorNameFieldName = "sColor";
        private const string InsulatedFieldName = "bInsulated";
        private const string ThicknessFieldName = "pThickness";
        private const string GlassTypeFieldName = "sGlassType";
        private const string PriceFieldName = "pPrice";
        private const string MinBlockAreaFieldName = "pMinBlockArea";
        private const string DiscountQuantityFieldName = "pDiscountQty";
        private const string LaborCodeFieldName = "iLaborCode";
        private const string SupplierFieldName = "sSupplier";
        private const string LastModifiedFieldName = "dEditDate";
        private const string TypeLabelFieldName = "sTypeLabel";
        private const string IsAFavoriteFieldName = "bFavorites";
        private const string HatchPatternFieldName = "HatchPattern";
        private const string FillColorFieldName = "FillColor";

        /// <summary>
        /// Marked Obsolete, so any code that refers to it gets an obsolete-member warning at build
        /// time.
        /// </summary>
        [Obsolete]
        private const string UserIdFieldName = "UserID";

        /// <summary>
        /// Only names the logger; Connection is not assigned here. It must hold an open connection
        /// before Insert or Update, which both check it first.
        /// </summary>
        public GlassProductService() : base(log4net.LogManager.GetLogger("GlassProductService"))
        {
        }

        public void Insert(GlassProduct glassProduct)
        {
            // A null or closed connection is rejected up front with InvalidOperationException,
            // rather than failing inside Execute.
            if ((Connection == null) || (Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Insert"));
            }

            // The statement lists fifteen columns and then fifteen values in the same order, so a
            // column added or moved in one list must be added or moved at the same position in the
            // other. GlassID is left out because the database assigns it.
            var insertCommand = new StringBuilder();

            // Start with the INSERT INTO header
            insertCommand.Append("INSERT INTO ");

            // Adds the name of the table
            insertCommand.Append(GlassProductTableName);
            insertCommand.Append(" (");

            insertCommand.Append(DescriptionFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(ColorNameFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(InsulatedFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(ThicknessFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(GlassTypeFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(PriceFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(MinBlockAreaFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(DiscountQuantityFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(LaborCodeFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(SupplierFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(LastModifiedFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(TypeLabelFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(HatchPatternFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(FillColorFieldName);
            insertCommand.Append(", ");

            insertCommand.Append(IsAFavoriteFieldName);
            insertCommand.Append(") VALUES (");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.Description));
            insertCommand.Append(", ");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.ColorName));
            insertCommand.Append(", ");

            // Appending a bool writes the text True or False, which Access SQL reads as a boolean
            // literal.
            insertCommand.Append(glassProduct.Insulated);
            insertCommand.Append(", ");

            // Numbers are formatted with the invariant culture so the decimal separator is always
            // a period. Under a culture using commas, 0.25 would become 0,25 and be read as two
            // values, shifting every later column.
            insertCommand.Append(glassProduct.Thickness.ToString(CultureInfo.InvariantCulture));
            insertCommand.Append(", ");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.GlassType));
            insertCommand.Append(", ");

            insertCommand.Append(glassProduct.PricePerSquareFoot.ToString(CultureInfo.InvariantCulture));
            insertCommand.Append(", ");

            insertCommand.Append(glassProduct.MinBlockArea.ToString(CultureInfo.InvariantCulture));
            insertCommand.Append(", ");

            insertCommand.Append(glassProduct.DiscountQuantity.ToString(CultureInfo.InvariantCulture));
            insertCommand.Append(", ");

            insertCommand.Append(glassProduct.LaborCode);
            insertCommand.Append(", ");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.Supplier));
            insertCommand.Append(", ");

            insertCommand.Append(DateToDbString(glassProduct.LastModified));
            insertCommand.Append(", ");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.TypeLabel));
            insertCommand.Append(", ");

            // The nullable enum is cast to int? so its numeric value, not its name, goes into the
            // SQL, and a missing pattern stays null for ValueOrNull.
            insertCommand.Append(ValueOrNull((int?)glassProduct.HatchPattern));
            insertCommand.Append(", ");

            insertCommand.Append(EscapedStringWithQuotes(glassProduct.FillColor));
            insertCommand.Append(", ");

            insertCommand.Append(glassProduct.IsAFavorite);
            insertCommand.Append(")");

            Connection.Execute(insertCommand.ToString(), out var recordsAffected);

            // Anything but one affected row, including zero, is treated as failure, and GlassId is
            // then left unchanged.
            if ((int)recordsAffected != 1)
            {
                throw new Exception("Failed to insert glassProduct into the database.");
            }

            // The key is read back only after the row count check, so the entity gets an id only
            // when the insert went in.
            glassProduct.GlassId = GetLastIdentity();
        }

        public GlassProduct FindOne(int glassId)
        {
            // glassId is an int, so formatting it straight into the WHERE clause yields a plain
            // numeric literal.
            return FindOneWithQuery("SELECT * FROM [Glass] " + string.Format("WHERE [{0}] = {1}", GlassIdFieldName, glassId));
        }

        /// <summary>
        /// Each nullable column uses 'as' with a fallback, so a DBNull, or a value boxed as a
        /// different type than the one named, becomes false, 0 or null instead of throwing. For
        /// example, a null pThickness gives Thickness 0. GlassID is cast directly and throws if it
        /// is not a boxed int.
        /// </summary>
        protected override GlassProduct CreateEntityFromFields(Fields f)
        {
            return new GlassProduct
            {
                GlassId = (int)f[GlassIdFieldName].Value,
                Description = f[DescriptionFieldName].Value as string,
                ColorName = f[ColorNameFieldName].Value as string,
                Insulated = f[InsulatedFieldName].Value as bool? ?? false,
                Thickness = f[ThicknessFieldName].Value as float? ?? 0,
                GlassType = f[GlassTypeFieldName].Value as string,
                PricePerSquareFoot = f[PriceFieldName].Value as decimal? ?? 0.0m,
                MinBlockArea = f[MinBlockAreaFieldName].Value as float? ?? 0,
                DiscountQuantity = f[DiscountQuantityFieldName].Value as float? ?? 0,
                LaborCode = f[LaborCodeFieldName].Value as short? ?? 0,
                Supplier = f[SupplierFieldName].Value as string,
                LastModified = f[LastModifiedFieldName].Value as DateTime?,
                TypeLabel = f[TypeLabelFieldName].Value as string,
                IsAFavorite = f[IsAFavoriteFieldName].Value as bool? ?? false,
                HatchPattern = f[HatchPatternFieldName].Value as HatchPattern?,
                FillColor = f[FillColorFieldName].Value as string,
            };
        }

        public void Update(GlassProduct glassProduct)
        {
            if ((Connection == null) || (Connection.State == (int)ADODB.ObjectStateEnum.adStateClosed))
            {
                throw new InvalidOperationException(string.Format(InvalidConnectionErrorMessage, "Update"));
            }

            // The timestamp is taken once, so the value written to dEditDate and the value later
            // stored on the entity are the same instant.
            var lastModified = DateTime.Now;

            var updateCommand = new StringBuilder();

            // Adds the name of the table
            updateCommand.Append("UPDATE ");
            updateCommand.Append(GlassProductTableName);
            updateCommand.Append(" SET ");

            // Each column is written as name = value, so unlike Insert the order of these pairs
            // does not have to match another list.
            updateCommand.Append(DescriptionFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.Description));
            updateCommand.AppendLine(", ");

            updateCommand.Append(ColorNameFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.ColorName));
            updateCommand.AppendLine(", ");

            updateCommand.Append(InsulatedFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.Insulated);
            updateCommand.AppendLine(", ");

            updateCommand.Append(ThicknessFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.Thickness.ToString(CultureInfo.InvariantCulture));
            updateCommand.AppendLine(", ");

            updateCommand.Append(GlassTypeFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.GlassType));
            updateCommand.AppendLine(", ");

            updateCommand.Append(PriceFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.PricePerSquareFoot.ToString(CultureInfo.InvariantCulture));
            updateCommand.AppendLine(", ");

            updateCommand.Append(MinBlockAreaFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.MinBlockArea.ToString(CultureInfo.InvariantCulture));
            updateCommand.AppendLine(", ");

            updateCommand.Append(DiscountQuantityFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.DiscountQuantity.ToString(CultureInfo.InvariantCulture));
            updateCommand.AppendLine(", ");

            updateCommand.Append(LaborCodeFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.LaborCode);
            updateCommand.AppendLine(", ");

            updateCommand.Append(SupplierFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.Supplier));
            updateCommand.AppendLine(", ");

            updateCommand.Append(LastModifiedFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(DateToDbString(lastModified));
            updateCommand.AppendLine(", ");

            updateCommand.Append(TypeLabelFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.TypeLabel));
            updateCommand.AppendLine(", ");

            updateCommand.Append(IsAFavoriteFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(glassProduct.IsAFavorite);
            updateCommand.AppendLine(", ");

            updateCommand.Append(HatchPatternFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(ValueOrNull((int?)glassProduct.HatchPattern));
            updateCommand.AppendLine(", ");

            // FillColor is the last pair, so it is followed by a space rather than a comma before
            // the WHERE clause.
            updateCommand.Append(FillColorFieldName);
            updateCommand.Append(" = ");
            updateCommand.Append(EscapedStringWithQuotes(glassProduct.FillColor));

            updateCommand.AppendLine(" ");

            // Section where the record is identified
            updateCommand.AppendLine("WHERE ");
            // The record is picked by GlassId alone; an id with no row matches nothing, and the
            // check below then throws.
            updateCommand.AppendLine(string.Format("{0} = {1}",
                GlassIdFieldName, glassProduct.GlassId
            ));

            Connection.Execute(updateCommand.ToString(), out var recordsAffected);

            if ((int)recordsAffected != 1)
            {
                throw new Exception(string.Format("Issue updating {0} record. recordsAffected = {1}", nameof(GlassProduct), recordsAffected));
            }

            // Set only after the row count check, so a failed update leaves the entity's
            // LastModified as it was.
            glassProduct.LastModified = lastModified;
        }
    }
}
