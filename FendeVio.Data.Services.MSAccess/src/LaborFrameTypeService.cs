/*
 * Stores and reads labor rows for frame types in the MainLabor table, using the ADO connection
 * taken from the provider at construction. Insert builds one INSERT statement as text, with the
 * frame type quoted and escaped and every number written in the invariant culture. It runs that
 * statement, checks that exactly one row was added, then sets the entity's Id from
 * GetLastIdentity. The Find methods build SELECT text and hand it to the base class's
 * FindOneWithQuery or FindManyWithQuery, and CreateEntityFromFields is the override that turns one
 * record into a LaborFrameType. Insert writes and CreateEntityFromFields reads the same column
 * constants, so those names bind both paths to the table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using FendeVio.Entities;
using log4net;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess
{
    /// <summary>
    /// COM-visible service over the MainLabor table. Each row holds the fabrication, install,
    /// caulking and misc times and the hourly rates for one frame type.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("cb835f9f-65e1-409a-8075-d5d8e2c70fda")]
    [ComVisible(true)]
    public class LaborFrameTypeService : AdoEntityServiceBase<LaborFrameType>, ILaborFrameTypeService
    {
        /// <summary>
        /// Insert writes this name bare after INSERT INTO, while the Find queries wrap it in square
        /// brackets. A name with a space or a reserved word would need brackets in Insert as well.
        /// </summary>
        private const string TableName = "MainLabor";

        //lookup fields
        private const string IdFieldName = "ID";
        /// <summary>
        /// This is the only text column and the lookup key for FindOne(string). Insert runs its
        /// value through EscapedStringWithQuotes, and the entity reads it back with "as string".
        /// </summary>
        private const string FrameTypeFieldName = "sFrameType";

        //scalar fields
        private const string TimePerCutFieldName = "pTimePerCut";

        /// <summary>
        /// These are the database column names. Changing one here breaks both the INSERT and the
        /// read in CreateEntityFromFields.
        /// </summary>
        private const string InstallTimePerJointFieldName = "pInstallPerJoint";
        private const string InstallTimePerElevationFieldName = "pInstallPerElev";
        private const string InstallTimePerPanelFieldName = "pInstallPerPanel";
        /// <summary>
        /// The property names differ from these column names, so the pairing has to be checked by
        /// hand. This column is filled from and read into PressurePlateTimePerFoot.
        /// </summary>
        private const string InstallTimePressurePlateFieldName = "pFacePressPlateTime";
        private const string InstallTimeSingleDoorWithTransomFieldName = "pSingleDrwTInstall";
        private const string InstallTimeSingleDoorWithoutTransomFieldName = "pSingleDrnTInstall";
        private const string InstallTimePairDoorWithTransomFieldName = "pPairDrwTInstall";
        private const string InstallTimePairDoorWithoutTransomFieldName = "pPairDrnTInstall";
        /// <summary>
        /// This column holds InstallTimePerDoor, in Insert and in CreateEntityFromFields alike.
        /// </summary>
        private const string InstallTimePerDoorFieldName = "pDoorAdjust";
        private const string InstallTimeDoorHardwareFieldName = "pDrHrdwrInstall";
        /// <summary>
        /// This column holds AdditionalGasketInstallTime.
        /// </summary>
        private const string InstallTimeGasketFieldName = "pAddedVinylInstall";
        private const string GlassCuttingTimeFieldName = "pGlassCutting";

        private const string FabTimePerJointFieldName = "pFabTimePerJoint";
        private const string FabTimePerElevFieldName = "pFabTimePerElev";
        private const string FabTimePerPanelFieldName = "pFabTimePerPanel";
        private const string FabTimeSingleDoorWithTransomFieldName = "pSingleDrwTFab";
        private const string FabTimeSingleDoorWithoutTransomFieldName = "pSingleDrnTFab";
        private const string FabTimePairDoorWithTransomFieldName = "pPairDrwTFab";
        private const string FabTimePairDoorWithoutTransomFieldName = "pPairDrnTFab";
        private const string FabTimeDoorHardwareFieldName = "pDrHrdwrFab";

        /// <summary>
        /// This column holds PerimeterCaulkingTimePerFoot.
        /// </summary>
        private const string PerimeterCaulkFieldName = "pPerimeterCaulk";
        private const string AddedCaulkingTimeFieldName = "pAddedCaulking";
        private const string StructuralSealantTimeFieldName = "pStructuralSealant";

        private const string MiscClipsPuttyTimeFieldName = "pMiscClipsPutty";
        private const string BreakMetalTimeFieldName = "pBreakMetalInstall";
        private const string MiscElevationLaborTimeFieldName = "pMiscElevLabor";

        /// <summary>
        /// The rate columns are read back as decimal. The time columns are read back as float.
        /// </summary>
        private const string HourlyFabRateTimeFieldName = "cFabRate";
        private const string HourlyInstallRateTimeFieldName = "cInstallRate";
        private const string HourlyGlazingRateFieldName = "cGlazingRate";
        private const string HourlyMiscRateFieldName = "cMiscRate";


        /// <summary>
        /// The logger is created under the class name and passed to the base. A null provider
        /// throws at provider.Connection before any query can run.
        /// </summary>
        public LaborFrameTypeService(IMasterConnectionProvider provider)
            : base(LogManager.GetLogger("LaborFrameTypeService"))
        {
            // The connection is taken once, at construction. Each Insert checks it again, because
            // it may be closed by then.
            Connection = provider.Connection;
        }

        /// <summary>
        /// Inserts one row and then writes the new key back into laborFrameType.Id, so the caller's
        /// object is changed in place. A null laborFrameType passes the connection check and fails
        /// on its first property read, before any SQL is sent.
        /// </summary>
        public void Insert(LaborFrameType laborFrameType)
        {
            // Refuse to build SQL against a missing or closed connection, and report which
            // operation failed.
            if (Connection == null || Connection.State == (int) ADODB.ObjectStateEnum.adStateClosed)
                throw new InvalidOperationException(String.Format(InvalidConnectionErrorMessage, "Insert"));

            // The statement names 32 columns and supplies 32 values. The column at each position
            // takes the value at the same position in the VALUES list.
            var sb = new StringBuilder();
            // The order of these columns is a rule the code relies on. The values below are
            // appended in exactly the same order. A field added to one list must go at the same
            // spot in the other, or the values are silently stored in the wrong columns.
            sb.Append("INSERT INTO " + TableName + " (");
            sb.Append(FrameTypeFieldName);
            sb.Append(", ");
            sb.Append(TimePerCutFieldName);
            sb.Append(", ");
            sb.Append(FabTimePerJointFieldName);
            sb.Append(", ");
            sb.Append(FabTimePerElevFieldName);
            sb.Append(", ");
            sb.Append(FabTimePerPanelFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePerJointFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePerElevationFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePerPanelFieldName);
            sb.Append(", ");
            // This is the ninth column. Its value is the ninth one appended,
            // PressurePlateTimePerFoot.
            sb.Append(InstallTimePressurePlateFieldName);
            sb.Append(", ");
            sb.Append(FabTimeSingleDoorWithTransomFieldName);
            sb.Append(", ");
            sb.Append(FabTimeSingleDoorWithoutTransomFieldName);
            sb.Append(", ");
            sb.Append(InstallTimeSingleDoorWithTransomFieldName);
            sb.Append(", ");
            sb.Append(InstallTimeSingleDoorWithoutTransomFieldName);
            sb.Append(", ");
            sb.Append(FabTimePairDoorWithTransomFieldName);
            sb.Append(", ");
            sb.Append(FabTimePairDoorWithoutTransomFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePairDoorWithTransomFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePairDoorWithoutTransomFieldName);
            sb.Append(", ");
            sb.Append(InstallTimePerDoorFieldName);
            sb.Append(", ");
            sb.Append(FabTimeDoorHardwareFieldName);
            sb.Append(", ");
            sb.Append(InstallTimeDoorHardwareFieldName);
            sb.Append(", ");
            // This is the 21st column. It pairs with the 21st value, AdditionalGasketInstallTime.
            sb.Append(InstallTimeGasketFieldName);
            sb.Append(", ");
            sb.Append(GlassCuttingTimeFieldName);
            sb.Append(", ");
            sb.Append(PerimeterCaulkFieldName);
            sb.Append(", ");
            sb.Append(AddedCaulkingTimeFieldName);
            sb.Append(", ");
            sb.Append(StructuralSealantTimeFieldName);
            sb.Append(", ");
            sb.Append(MiscClipsPuttyTimeFieldName);
            sb.Append(", ");
            sb.Append(BreakMetalTimeFieldName);
            sb.Append(", ");
            sb.Append(MiscElevationLaborTimeFieldName);
            sb.Append(", ");
            sb.Append(HourlyFabRateTimeFieldName);
            sb.Append(", ");
            sb.Append(HourlyInstallRateTimeFieldName);
            sb.Append(", ");
            sb.Append(HourlyGlazingRateFieldName);
            sb.Append(", ");
            sb.Append(HourlyMiscRateFieldName);
            sb.Append(") VALUES (");
            // Only FrameType is quoted and escaped. The float and decimal values are written with
            // the invariant culture. A culture that uses a comma as the decimal sign would otherwise
            // turn 1.5 into "1,5", which reads as two values and breaks the column count.
            sb.Append(EscapedStringWithQuotes(laborFrameType.FrameType));
            sb.Append(", ");
            sb.Append(laborFrameType.TimePerCut.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimePerJoint.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimePerElevation.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimePerPanel.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePerJoint.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePerElevation.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePerPanel.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            // The pressure plate value sits in ninth place to match
            // InstallTimePressurePlateFieldName in the column list, even though the property name
            // differs.
            sb.Append(laborFrameType.PressurePlateTimePerFoot.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimeSingleDoorWithTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimeSingleDoorWithoutTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimeSingleDoorWithTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimeSingleDoorWithoutTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimePairDoorWithTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimePairDoorWithoutTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePairDoorWithTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePairDoorWithoutTransom.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimePerDoor.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.FabTimeDoorHardware.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.InstallTimeDoorHardware.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            // The 21st value goes into InstallTimeGasketFieldName.
            sb.Append(laborFrameType.AdditionalGasketInstallTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.GlassCuttingTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.PerimeterCaulkingTimePerFoot.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.AdditionalCaulkingTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.StructuralSealantTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.MiscClipsPuttyTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.BreakMetalTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.MiscElevationLaborTime.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            // The four rates are decimals. The invariant culture writes 42.50m as "42.50", with a
            // point as the decimal sign whatever the thread's culture.
            sb.Append(laborFrameType.HourlyFabricationRate.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.HourlyInstallRate.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.HourlyGlazingRate.ToString(CultureInfo.InvariantCulture));
            sb.Append(", ");
            sb.Append(laborFrameType.HourlyMiscRate.ToString(CultureInfo.InvariantCulture));
            sb.Append(")");

            object recordsAffected;
            // recordsAffected is read back with a hard int cast. The Id lookup below runs only
            // after the count check passes.
            Connection.Execute(sb.ToString(), out recordsAffected);
            // Any count other than one means the insert did not take. The Id is assigned only
            // after this check passes.
            if ((int) recordsAffected != 1)
            {
                throw new Exception("Failed to insert laborFrameType into the database.");
            }

            //set Id value
            laborFrameType.Id = GetLastIdentity();
        }

        #region ILaborFrameTypeService Members

        /// <summary>
        /// The id is an int, so it goes into the SQL text unquoted. It is formatted straight in,
        /// with nothing to escape.
        /// </summary>
        public LaborFrameType FindOne(int id)
        {
            return FindOneWithQuery(string.Format("SELECT * FROM [{0}] WHERE [{1}] = {2}", TableName, IdFieldName, id));
        }

        /// <summary>
        /// A null is rejected here because it would otherwise become a comparison against an
        /// escaped null string. If several rows share the frame type, FindOneWithQuery decides
        /// which one is returned.
        /// </summary>
        public LaborFrameType FindOne(string frameType)
        {
            if (frameType == null)
                throw new ArgumentNullException("frameType");
            // The match is on the sFrameType column only. The value goes through the same escaping
            // used by Insert, so a frame type saved by Insert is looked up with the same text.
            return FindOneWithQuery("SELECT * FROM [" + TableName + "] WHERE [" + FrameTypeFieldName + "] = " +
                                    EscapedStringWithQuotes(frameType));
        }

        /// <summary>
        /// Returns every row in the table.
        /// </summary>
        public IEnumerable<LaborFrameType> FindAll()
        {
            // The query has no ORDER BY, so rows come back in whatever order the database returns
            // them.
            return FindManyWithQuery("SELECT * FROM [" + TableName + "]");
        }

        #endregion

        /// <summary>
        /// Builds one entity from the current record. Id must be a non-null int. A null FrameType
        /// comes back as null.
        /// </summary>
        protected override LaborFrameType CreateEntityFromFields(ADODB.Fields fields)
        {         
            // The entity is created before the try block but returned only if every field below is
            // read without error. Otherwise the caller gets an exception and no partial entity.
            var lft = new LaborFrameType();
            try
            {
                // The hard int cast throws on a null ID. The catch below wraps that exception.
                lft.Id = (int) fields[IdFieldName].Value;
                lft.FrameType = fields[FrameTypeFieldName].Value as string;
                // "as float?" turns both a database null and a column of a different type into 0.
                // A column stored as double would quietly read as 0 instead of failing.
                lft.TimePerCut = (fields[TimePerCutFieldName].Value as float?) ?? 0;
                // Fields are looked up by name, so the order of reads here does not have to match
                // the column order in Insert.
                lft.InstallTimePerJoint = (fields[InstallTimePerJointFieldName].Value as float?) ?? 0;
                lft.InstallTimePerElevation = (fields[InstallTimePerElevationFieldName].Value as float?) ?? 0;
                lft.InstallTimePerPanel = (fields[InstallTimePerPanelFieldName].Value as float?) ?? 0;
                lft.FabTimePerJoint = (fields[FabTimePerJointFieldName].Value as float?) ?? 0;
                lft.FabTimePerElevation = (fields[FabTimePerElevFieldName].Value as float?) ?? 0;
                lft.FabTimePerPanel = (fields[FabTimePerPanelFieldName].Value as float?) ?? 0;
                lft.FabTimeSingleDoorWithTransom = (fields[FabTimeSingleDoorWithTransomFieldName].Value as float?) ?? 0;
                lft.FabTimeSingleDoorWithoutTransom = (fields[FabTimeSingleDoorWithoutTransomFieldName].Value as float?) ?? 0;
                lft.InstallTimeSingleDoorWithTransom = (fields[InstallTimeSingleDoorWithTransomFieldName].Value as float?) ?? 0;
                lft.InstallTimeSingleDoorWithoutTransom = (fields[InstallTimeSingleDoorWithoutTransomFieldName].Value as float?) ?? 0;
                lft.FabTimePairDoorWithTransom = (fields[FabTimePairDoorWithTransomFieldName].Value as float?) ?? 0;
                lft.FabTimePairDoorWithoutTransom = (fields[FabTimePairDoorWithoutTransomFieldName].Value as float?) ?? 0;
                lft.InstallTimePairDoorWithTransom = (fields[InstallTimePairDoorWithTransomFieldName].Value as float?) ?? 0;
                lft.InstallTimePairDoorWithoutTransom = (fields[InstallTimePairDoorWithoutTransomFieldName].Value as float?) ?? 0;
                lft.InstallTimePerDoor = (fields[InstallTimePerDoorFieldName].Value as float?) ?? 0;
                lft.FabTimeDoorHardware = (fields[FabTimeDoorHardwareFieldName].Value as float?) ?? 0;
                lft.InstallTimeDoorHardware = (fields[InstallTimeDoorHardwareFieldName].Value as float?) ?? 0;
                // The pressure plate column is read into PressurePlateTimePerFoot, the same
                // pairing Insert uses. For example, a stored single 0.25 comes back as 0.25f, and
                // a null comes back as 0.
                lft.PressurePlateTimePerFoot = (fields[InstallTimePressurePlateFieldName].Value as float?) ?? 0;
                lft.PerimeterCaulkingTimePerFoot = (fields[PerimeterCaulkFieldName].Value as float?) ?? 0;
                lft.AdditionalCaulkingTime = (fields[AddedCaulkingTimeFieldName].Value as float?) ?? 0;
                lft.AdditionalGasketInstallTime = (fields[InstallTimeGasketFieldName].Value as float?) ?? 0;
                lft.GlassCuttingTime = (fields[GlassCuttingTimeFieldName].Value as float?) ?? 0;
                lft.StructuralSealantTime = (fields[StructuralSealantTimeFieldName].Value as float?) ?? 0;
                lft.MiscClipsPuttyTime = (fields[MiscClipsPuttyTimeFieldName].Value as float?) ?? 0;
                lft.BreakMetalTime = (fields[BreakMetalTimeFieldName].Value as float?) ?? 0;
                lft.MiscElevationLaborTime = (fields[MiscElevationLaborTimeFieldName].Value as float?) ?? 0;
                // The currency columns must arrive as decimal. Any other type reads as 0, in the
                // same way as the times above.
                lft.HourlyFabricationRate = (fields[HourlyFabRateTimeFieldName].Value as decimal?) ?? 0;
                // A rate stored as a decimal 35.00 reads back as 35.00m. A null rate reads back as
                // 0m.
                lft.HourlyInstallRate = (fields[HourlyInstallRateTimeFieldName].Value as decimal?) ?? 0;
                lft.HourlyGlazingRate = (fields[HourlyGlazingRateFieldName].Value as decimal?) ?? 0;
                lft.HourlyMiscRate = (fields[HourlyMiscRateFieldName].Value as decimal?) ?? 0;

            } catch (System.Runtime.InteropServices.COMException comex) {
                // A COM error from reading a field is rewrapped in a plain Exception with an empty
                // message. The original error is kept only as InnerException, so callers must look
                // there for the cause.
                throw new Exception("", comex);
            } catch (Exception ex) {
                // Any other failure, such as the InvalidCastException from a null ID, is wrapped
                // the same way. COMException derives from Exception, so this catch gives the same
                // result the block above does.
                throw new Exception("",  ex);
            }
            // The entity is returned only when every field has been read. Missing or mistyped
            // numeric columns have already been turned into 0.
            return lft;
        }
    }
}
