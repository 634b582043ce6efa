/*
 * Brings the master and vendor Access databases up to the running application's schema and seed
 * data through ADODB. EnsureMasterIsUpToDate reads a numeric version from UserSettings and a
 * dotted version from MasterInfo. It runs the legacy steps gated on those versions, then the
 * GUID-keyed migrations that MigrationService records. EnsureVendorIsUpToDate does the same for a
 * vendor or backup database, gating its legacy steps on the vendor's stored version before running
 * GUID-keyed migrations and DbMigration objects. Most private helpers read the shared m_connection
 * field and run SQL through the inherited Execute, so every public entry point that uses them
 * assigns m_connection first.
 */
using ADODB;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using FendeVio.Entities;
using FendeVio.Services;
using FendeVio.Services.Data;
using FendeVio.Utilities;
using FendeVio.Data.Services.MSAccess.Migration.Migrations;
using System.Windows;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess.Migration
{

  // | ======================================================================================================================
  //  /
  //  |	Updater
  //  |	=======
  //  |
  //   \
  //  /    updates the master and vendor databases
  //  |
  // / ========================================================================================================================

  [
    ComVisible(true),
    Guid("7ec43b69-8ffc-44b4-a9f5-77ef98330d9f"),
    ClassInterface(ClassInterfaceType.AutoDual)
  ]
  public class Updater : UpdaterBase
  {
    /// <summary>
    /// Hands the logger to UpdaterBase; the oLogger used throughout this class is reached through
    /// that base rather than declared here.
    /// </summary>
    public Updater(ILogger logger) : base(logger) {}
    /// <summary>
    /// Writes the lowest version values into whichever VendorInfo version columns exist, then
    /// purges Elevations rows that have no JobID. Each column is checked before its UPDATE because
    /// an UPDATE naming an absent column fails on the whole statement. This method runs directly on
    /// the passed connection and does not touch m_connection.
    /// </summary>
    public void RepairAndReset(Connection connection)
    {
      object recordsAffected;
      if (FieldExistsInTable(connection, "VendorInfo", "sAppVersion"))
      {
        connection.Execute("UPDATE VendorInfo SET sAppVersion = '15.0.0.0'", out recordsAffected);
      }
      if (FieldExistsInTable(connection, "VendorInfo", "iAppVersion"))
      {
        connection.Execute("UPDATE VendorInfo SET iAppVersion = 0", out recordsAffected);
      }
      // Rows with a null JobID would make the (int) cast in GetMapOfElevationIdsToJobIds throw, so
      // removing them here keeps that later map build from failing.
      FixNullJobIdInElevationsTable(connection);
    }

    private static void FixNullJobIdInElevationsTable(Connection connection)
    {
      object recordsAffected;
      connection.Execute("DELETE FROM Elevations WHERE JobID IS NULL", out recordsAffected);
    }

    /// <summary>
    /// Upgrades the master database to the given application version. It reads the stored numeric
    /// version, makes sure MasterInfo exists, runs the legacy steps, and then runs the GUID-tracked
    /// migrations. Any exception closes the open recordset, shows a blocking message box, and
    /// rethrows the original exception unchanged to the caller.
    /// </summary>
    public void EnsureMasterIsUpToDate(Connection oMasterConnection, Version version)
    {
      Recordset oMasterRS = null;
      try
      {
        // from testing, we found that the legacy master database migration needs to
        // happen before running the new migrations
        m_connection = oMasterConnection;
        oMasterRS = new Recordset();

        // Get the last version the user ran
        const string versionQuery = "SELECT * FROM UserSettings WHERE sFormName='UserSettings' AND sAction='CheckVersion'";

        // Logs the query before it runs, so a failure on a missing UserSettings table can be
        // traced to this statement.
        LogQuery(oLogger, versionQuery);

        // A client-side static read-only cursor is enough for a single lookup. The same Recordset
        // object is later reopened for writing inside RunLegacyMasterMigrations, so it is closed
        // rather than discarded.
        oMasterRS.CursorLocation = CursorLocationEnum.adUseClient;
        oMasterRS.Open(versionQuery, oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);

        int versionNumber;

        // No CheckVersion row means the master was never stamped, so 0 makes every numeric-gated
        // legacy step run.
        if (oMasterRS.EOF)
        {
          versionNumber = 0;
        }
        else
        {
          // The as int? conversion maps a DBNull or any non-Int32 value to 0, so an unreadable
          // stamp is treated the same as a missing one.
          versionNumber = oMasterRS.Fields["iValue"].Value as int? ?? 0;
        }

        oMasterRS.Close();

        var masterVersion = new Version();
        if (!TableExists(oMasterConnection, "MasterInfo"))
        {
          Execute("CREATE TABLE [MasterInfo] ([sAppVersion] VARCHAR(16))", null);
          Execute("INSERT INTO [MasterInfo] ([sAppVersion]) VALUES ('0.0.0.0')", null);
        }
        else
        {
          // When MasterInfo exists, its first row's sAppVersion supplies the dotted version used
          // by the Version-based gates.
          masterVersion = GetMasterVersion(oMasterConnection);
        }

        // The recordset goes by ref so the legacy routine can reopen it on the same version query
        // and write the new CheckVersion stamp.
        RunLegacyMasterMigrations(oMasterConnection, version, ref oMasterRS, versionNumber, versionQuery, masterVersion);

        // The history is read once into migrationHistory. Each GUID migration checks that snapshot
        // and inserts its own id afterwards, so a migration added during this run is not visible
        // in the snapshot.
        MigrationService migrationService = new MigrationService();
        migrationService.Connection = oMasterConnection;
        migrationService.EnsureMigrationHistoryTableExists();
        var migrationHistory = migrationService.FindAll();
        AddJsonFieldToSystemDefaults(migrationService, migrationHistory);
        // Runs against the master's Glass table. The vendor path calls the same routine for
        // JobGlass under the same GUID, and each records it through a MigrationService bound to
        // its own connection.
        AddGlassHatchField(migrationService, migrationHistory, "Glass");
      }
      catch
      {
        // The failure may happen while the recordset is open or after it was closed, so it is only
        // closed when its state is not already closed. Closing an already closed ADO recordset
        // would raise a second error here.
        if (oMasterRS != null && oMasterRS.State != (int)ObjectStateEnum.adStateClosed)
        {
          oMasterRS.Close();
        }

        // The message box blocks until the user dismisses it. The bare throw then preserves the
        // original exception and stack trace for the caller.
        MessageBox.Show("Issue ensuring master database is up-to-date " + Environment.NewLine + " in Updater.EnsureMasterIsUpToDate()");

        throw;
      }
    }

    /// <summary>
    /// Applies master schema and data fixes in ascending threshold order. The integer gates compare
    /// iMasterVersion, the Minor*100+Build stamp; for example a stored 401 skips steps up to 401
    /// and runs those at 410, 414, 700 and 800. The Version gates compare masterVersion from
    /// MasterInfo. Afterwards both stamps are raised to the running version when they are lower.
    /// </summary>
    private void RunLegacyMasterMigrations(
      Connection oMasterConnection,
      Version version,
      ref Recordset rsMasterInfo,
      int iMasterVersion,
      string sVersionQuery,
      Version masterVersion)
    {
      // Reached only for an unstamped or unreadable master. Each column is added only if absent,
      // and every existing row is given an explicit starting value.
      if (iMasterVersion == 0)
      {
        // Update the Master dB
        // Make any changes needed here
        if (!FieldExistsInTable(oMasterConnection, "JobLabor", "pHours"))
        {
          Execute("ALTER TABLE JobLabor ADD COLUMN pHours Single", null);
          Execute("UPDATE JobLabor SET pHours = 0", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "Glass", "bFavorites"))
        {
          Execute("ALTER TABLE Glass ADD COLUMN bFavorites Logical", null);
          Execute("UPDATE Glass SET bFavorites = False", null);
        }
      }

      const int minVersionWithAllCurrentFeatures = 30;
      // Below 30 the master gets seed rows, column-type corrections, renamed frame types and
      // several new columns in one pass. Each added column is guarded by an existence check, so a
      // partly migrated master only receives what it lacks.
      if (iMasterVersion < minVersionWithAllCurrentFeatures)
      {
        EnsureGlassRackHasLaborCode5Records();
        EnsureImpactSystemTypeHasGlazingMenRecords();

        // Runs after the labor code 5 rows are seeded, so the adjacency pass can also see those
        // new rows.
        EnsureGlassRackMinMaxValuesMatchForAdjacentRecords();

        if (!FieldExistsInTable(oMasterConnection, "SystemDefaults", "iRoundPanel"))
        {
          Execute("ALTER TABLE SystemDefaults ADD COLUMN iRoundPanel Integer", null);
          Execute("UPDATE SystemDefaults SET iRoundPanel = False", null);
        }

        // EnsureFieldIsType reads the column's current ADO type and alters it only when it is not
        // adSingle.
        EnsureFieldIsType("MainLabor", "pFacePressPlateTime", DataTypeEnum.adSingle);
        // Both tables receive the same rename so that frame-type text continues to match between
        // MainLabor and GlazingMen, which EnsureTypeIDExistsForGlazingMenRecords later pairs by
        // sFrameType.
        Execute("UPDATE MainLabor SET sFrameType = 'Can/Stick' WHERE sFrameType='Can System'", null);
        Execute("UPDATE GlazingMen SET sFrameType = 'Can/Stick' WHERE sFrameType='Can System'", null);

        if (!FieldExistsInTable(oMasterConnection, "Users", "ElevID"))
        {
          Execute("ALTER TABLE Users ADD COLUMN ElevID Integer", null);
          Execute("UPDATE Users SET ElevID = 0", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "SystemDefaults", "mCompanyNotes"))
        {
          Execute("ALTER TABLE SystemDefaults ADD COLUMN mCompanyNotes MEMO", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "SystemDefaults", "mCompanyExclusions"))
        {
          Execute("ALTER TABLE SystemDefaults ADD COLUMN mCompanyExclusions MEMO", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "MainLabor", "pFabTimePerPanel"))
        {
          Execute("ALTER TABLE MainLabor ADD COLUMN pFabTimePerPanel float", null);
          Execute("UPDATE MainLabor SET pFabTimePerPanel = 0", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "MainLabor", "pInstallPerPanel"))
        {
          Execute("ALTER TABLE MainLabor ADD COLUMN pInstallPerPanel float", null);
          Execute("UPDATE MainLabor SET pInstallPerPanel = 0", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "Glass", "sTypeLabel"))
        {
          Execute("ALTER TABLE Glass ADD COLUMN sTypeLabel nvarchar(10)", null);
          Execute("UPDATE Glass SET sTypeLabel=''", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "Glass", "sColor"))
        {
          Execute("ALTER TABLE Glass ADD COLUMN sColor nvarchar(25)", null);
          Execute("UPDATE Glass SET sColor=''", null);
        }

        // The cover page table is created only when absent, with every column defined in one
        // statement.
        if (!TableExists(oMasterConnection, "DefaultCoverPage"))
        {
          Execute("CREATE TABLE DefaultCoverPage (JobID int, bIs11x17 smallint, sProjectNameHeader1 nvarchar(50), sProjectNameHeader2 nvarchar(50), mProjectAddrHeader memo, mGlassShopHeader memo, sDrawnBy nvarchar(50), sGlazingContractor nvarchar(50), mProject memo, dDate date, dRevisionDate date, sProjectNumber nvarchar(50), sGeneralContractor nvarchar(50), sArchitect nvarchar(50), sNumberOfSheets nvarchar(4), sFrameScheduleHeader nvarchar(50), mFrameSchedule memo, sGlassScheduleHeader nvarchar(50), mGlassSchedule memo, sLegendsHeader nvarchar(50), mLegends memo, sGeneralNotesHeader nvarchar(50), mGeneralNotes memo, sContractNotesHeader nvarchar(50), mContractNotes memo, sMiscNotesHeader nvarchar(50), mMiscNotes memo, sIndexHeader nvarchar(50), mIndex memo, sDoorHardwareHeader nvarchar(50), mDoorHardware memo)", null);
        }

        // Must come after the 'Can System' renames above, because it matches GlazingMen rows to
        // MainLabor rows by their sFrameType text.
        EnsureTypeIDExistsForGlazingMenRecords(oMasterConnection);
      }

      // Added 2011-08-15
      const int addedGuidsToUsersAndVendorsTables = 400;
      // The sUid columns are added first so EnsureAllUsersHaveAGuid can read and fill Users.sUid
      // in the same pass.
      if (iMasterVersion < addedGuidsToUsersAndVendorsTables)
      {
        if (!FieldExistsInTable(oMasterConnection, "Users", "sUid"))
        {
          Execute("ALTER TABLE Users ADD COLUMN sUid VARCHAR(36)", null);
        }

        if (!FieldExistsInTable(oMasterConnection, "Vendors", "sUid"))
        {
          Execute("ALTER TABLE Vendors ADD COLUMN sUid VARCHAR(36)", null);
        }

        EnsureAllUsersHaveAGuid(oMasterConnection);
      }

      // 2011-10-25
      const int addedHeatStrengthenedGlassToGlassTypes = 401;
      // An optimistic lock is needed because the row may be added through this recordset. The row
      // is added only when the SELECT finds no existing 'Heat Strengthened' row.
      if (iMasterVersion < addedHeatStrengthenedGlassToGlassTypes)
      {
        Recordset oRS2 = new Recordset();
        oRS2.CursorLocation = CursorLocationEnum.adUseClient;
        oRS2.Open("SELECT sType FROM GlassTypes WHERE sType = 'Heat Strengthened'", oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

        if (oRS2.EOF)
        {
          oRS2.AddNew();
          oRS2.Fields["sType"].Value = "Heat Strengthened";
          oRS2.Update();
        }

        oRS2.Close();
      }

      const int removeScaleDifference = 410;
      if (iMasterVersion < removeScaleDifference)
      {
        const string sQueryScale = "SELECT * FROM UserSettings WHERE sFormName = 'frmDrawingSettings' AND sAction = 'tnDetailScale'";

        Recordset rsScale = new Recordset();
        rsScale.CursorLocation = CursorLocationEnum.adUseClient;

        rsScale.Open(sQueryScale, oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

        while (!rsScale.EOF)
        {
          double prevVal = Convert.ToDouble(rsScale.Fields["sSettingType"].Value);
          rsScale.Fields["sSettingType"].Value = prevVal / 30;

          rsScale.Update();

          rsScale.MoveNext();
        }

        rsScale.Close();
      }

      const int addTimberSettings = 414;
      if (iMasterVersion < addTimberSettings)
      {
        MigrateElevationPrintScaleSetting();
      }

      // Drawing settings migrated to other methods
      const int removeGraphicsToolbarSettings = 700;
      if (iMasterVersion < removeGraphicsToolbarSettings)
      {
        MigrateDrawingSettings();
      }

      const int addVersionTable = 800;
      // EnsureMasterIsUpToDate already creates MasterInfo, so this only acts when the table is
      // still missing at this point.
      if (iMasterVersion < addVersionTable && !TableExists(oMasterConnection, "MasterInfo"))
      {
        Execute("CREATE TABLE [MasterInfo] ([sAppVersion] VARCHAR(16))", null);
      }

      var needsLicenseEmailAdded = masterVersion <= new Version("15.8.0.0") && !FieldExistsInTable(oMasterConnection, "Users", "LicenseEmail");
      if (needsLicenseEmailAdded)
      {
        Execute("ALTER TABLE [Users] ADD COLUMN [LicenseEmail] VARCHAR(254)");
      }

      // One GUID is generated per run and written to every MasterInfo row. The column is filled in
      // the same step in which it is added.
      var needsMasterInfoIdAdded = masterVersion <= new Version("15.9.0.3") && !FieldExistsInTable(oMasterConnection, "MasterInfo", "ID");
      if (needsMasterInfoIdAdded)
      {
        Execute("ALTER TABLE [MasterInfo] ADD COLUMN [ID] VARCHAR(36)");
        Execute("UPDATE [MasterInfo] SET [ID] = '"+Guid.NewGuid().ToString()+"'");
      }

      // The new column is filled with 0 right after it is added so that existing rows do not hold
      // NULL.
      var needsDefaultSurchargeTaxRateAdded = masterVersion <= new Version("15.8.4.9") && !FieldExistsInTable(oMasterConnection, "SystemDefaults", "pDefSurchargeTaxRate");
      if (needsDefaultSurchargeTaxRateAdded)
      {
        Execute("ALTER TABLE [SystemDefaults] ADD COLUMN [pDefSurchargeTaxRate] Single");
        Execute("UPDATE SystemDefaults SET pDefSurchargeTaxRate=0");
      }

      if (iMasterVersion < GetAppVersionAsNumber(version))
      {
        // Update version
        rsMasterInfo.CursorLocation = CursorLocationEnum.adUseClient;
        // Reopens the caller's recordset with an optimistic lock so it can be written. With no
        // matching row, AddNew creates the CheckVersion row.
        rsMasterInfo.Open(sVersionQuery, oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

        if (rsMasterInfo.EOF)
        {
          rsMasterInfo.AddNew();
        }

        rsMasterInfo.Fields["sFormName"].Value = "UserSettings";
        rsMasterInfo.Fields["sAction"].Value = "CheckVersion";
        rsMasterInfo.Fields["sSettingType"].Value = new DateTime().ToShortDateString();
        rsMasterInfo.Fields["iValue"].Value = GetAppVersionAsNumber(version);
        rsMasterInfo.Update();

        rsMasterInfo.Close();
      }

      // Records the full dotted version in the first MasterInfo row, inserting a row if the table
      // is empty.
      if (masterVersion < version)
      {
        rsMasterInfo = new Recordset();
        rsMasterInfo.CursorLocation = CursorLocationEnum.adUseClient;
        rsMasterInfo.Open("SELECT TOP 1 [sAppVersion] FROM [MasterInfo]", oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
        if (rsMasterInfo.EOF)
        {
          rsMasterInfo.AddNew();
        }

        rsMasterInfo.Fields["sAppVersion"].Value = version.ToString();

        rsMasterInfo.Update();
        rsMasterInfo.Close();
      }
    }

    /// <summary>
    /// A batch-optimistic lock buffers every sUid change until UpdateBatch, which writes them
    /// together. A DBNull sUid converts to an empty string through ToString, so NULL and '' are
    /// both treated as missing and given a new GUID. The returned recordset is not used by the
    /// caller.
    /// </summary>
    private static Recordset EnsureAllUsersHaveAGuid(Connection oMasterConnection)
    {
      // Go through and give the Users a GUID if they do not already have one.
      Recordset oRS3 = new Recordset();
      oRS3.CursorLocation = CursorLocationEnum.adUseClient;
      oRS3.Open("SELECT UserID, sUid FROM Users", oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockBatchOptimistic);

      while (!oRS3.EOF)
      {
        if (String.IsNullOrEmpty(oRS3.Fields["sUid"].Value.ToString()))
        {
          oRS3.Fields["sUid"].Value = Guid.NewGuid().ToString();
        }
        oRS3.MoveNext();
      }

      oRS3.UpdateBatch(AffectEnum.adAffectAll);

      return oRS3;
    }

    /// <summary>
    /// Runs only when GlazingMen lacks TypeID. It then links each MainLabor frame type to its
    /// GlazingMen rows by ID, or clones the 'Shear Block' rows for a frame type that has no
    /// GlazingMen rows.
    /// </summary>
    private void EnsureTypeIDExistsForGlazingMenRecords(Connection oMasterConnection)
    {
      // Fix for loss of frame types in the DB   ---   2/25/2011

      if (!FieldExistsInTable(oMasterConnection, "GlazingMen", "TypeID"))
      {
        Execute("ALTER TABLE GlazingMen ADD COLUMN TypeID LONG", null);
        Execute("UPDATE GlazingMen SET TypeID=0", null);

        var mainLaborRecords = new Recordset();
        mainLaborRecords.CursorLocation = CursorLocationEnum.adUseClient;
        mainLaborRecords.Open("SELECT ID, sFrameType FROM MainLabor ORDER BY sFrameType", oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);

        var glazingMenRecords = new Recordset();
        glazingMenRecords.CursorLocation = CursorLocationEnum.adUseClient;
        glazingMenRecords.Open("SELECT * FROM GlazingMen ORDER BY sFrameType", oMasterConnection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);

        while (!mainLaborRecords.EOF)
        {
          // Single quotes are doubled because the value is spliced both into the Find criterion
          // and into the SQL strings below.
          string frameType = Convert.ToString(mainLaborRecords.Fields["sFrameType"].Value).Replace("'", "''");
          // Find searches forward from the current row, so the cursor is reset first; otherwise a
          // match before the previous position would be missed and treated as absent.
          glazingMenRecords.MoveFirst();
          glazingMenRecords.Find(string.Format("sFrameType='{0}'", frameType), 0, SearchDirectionEnum.adSearchForward, System.Type.Missing);
          if (!glazingMenRecords.EOF)
          {
            Execute(string.Format("UPDATE GlazingMen SET TypeID={0} WHERE sFrameType='{1}'", mainLaborRecords.Fields["ID"].Value, frameType), null);
          }
          else
          {
            // Copies pManCount and pMinutes from every 'Shear Block' row under the new frame type.
            // If no 'Shear Block' rows exist, nothing is inserted.
            Execute(string.Format("INSERT INTO GlazingMen (sFrameType, pManCount, pMinutes, TypeID) SELECT '{0}', pManCount, pMinutes, {1} FROM GlazingMen WHERE sFrameType = 'Shear Block'", frameType, mainLaborRecords.Fields["ID"].Value), null);
          }
          mainLaborRecords.MoveNext();
        }
        mainLaborRecords.Close();
      }
    }

    /// <summary>
    /// Within each iLaborCode, makes each row's iUnitedMin equal the previous row's iUnitedMax. A
    /// labor code 1 row starting at 51 marks a database that needs this pass. For example, rows
    /// (0–50) and (51–100) become (0–50) and (50–100).
    /// </summary>
    private void EnsureGlassRackMinMaxValuesMatchForAdjacentRecords()
    {
      var quickCheck = new Recordset();
      quickCheck.CursorLocation = CursorLocationEnum.adUseClient;
      quickCheck.Open("SELECT * FROM [GlassRack] WHERE [iLaborCode] = 1 AND [iUnitedMin] = 51", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      var fixNeeded = quickCheck.EOF == false;
      quickCheck.Close();

      if (!fixNeeded) { return; }

      int previousLaborCode = 0;
      int previousUnitedMax = 0;

      var records = new Recordset();
      records.CursorLocation = CursorLocationEnum.adUseClient;
      // Ordering by labor code and then minimum makes adjacent rows in the cursor the consecutive
      // ranges of one labor code.
      records.Open("SELECT * FROM [GlassRack] ORDER BY [iLaborCode], [iUnitedMin]", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

      if (records.EOF)
      {
        return;
      }
      else
      {
        // The first row only seeds the comparison values, because it has no predecessor whose
        // maximum it should match.
        previousLaborCode = (int)records.Fields["iLaborCode"].Value;
        previousUnitedMax = (int)records.Fields["iUnitedMax"].Value;
      }

      records.MoveNext();

      while (!records.EOF)
      {
        int iLaborCode = (int)records.Fields["iLaborCode"].Value;
        // A labor code boundary resets the chain, because the first row of a new code is never
        // compared with the previous code's maximum.
        if ((int)records.Fields["iUnitedMin"].Value != previousUnitedMax
          && iLaborCode == previousLaborCode)
        {
          records.Fields["iUnitedMin"].Value = previousUnitedMax;
          records.Update();
        }

        previousLaborCode = iLaborCode;
        // The maximum is read after any update, so the next row is compared against this row's own
        // iUnitedMax.
        previousUnitedMax = (int)records.Fields["iUnitedMax"].Value;
        records.MoveNext();
      }

      records.Close();
    }

    /// <summary>
    /// Seeds the 'Impact System' man-count and minutes rows only when none exist. The same
    /// recordset that found no rows is used to insert them.
    /// </summary>
    private void EnsureImpactSystemTypeHasGlazingMenRecords()
    {
      var rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      rs.Open("SELECT * FROM GlazingMen WHERE sFrameType = 'Impact System'", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
      if (rs.EOF)
      {
        AddGlazingMenRecord(rs, "Impact System", 1, 45);
        AddGlazingMenRecord(rs, "Impact System", 2, 79.8f);
        AddGlazingMenRecord(rs, "Impact System", 4, 160);
        AddGlazingMenRecord(rs, "Impact System", 6, 216);
        AddGlazingMenRecord(rs, "Impact System", 8, 282);
        AddGlazingMenRecord(rs, "Impact System", 10, 356);
        AddGlazingMenRecord(rs, "Impact System", 12, 430);
        AddGlazingMenRecord(rs, "Impact System", 14, 510);
        AddGlazingMenRecord(rs, "Impact System", 16, 590);
        AddGlazingMenRecord(rs, "Impact System", 18, 670);
        AddGlazingMenRecord(rs, "Impact System", 20, 750);
      }
      rs.Close();
    }

    /// <summary>
    /// Appends and saves one GlazingMen row through the passed recordset, which must be open with a
    /// lock that permits AddNew. TypeID is not set here.
    /// </summary>
    private void AddGlazingMenRecord(Recordset rs, string frameType, float manCount, float minutes)
    {
      rs.AddNew();
      rs.Fields["sframetype"].Value = frameType;
      rs.Fields["pmancount"].Value = manCount;
      rs.Fields["pminutes"].Value = minutes;
      rs.Update();
    }

    /// <summary>
    /// Inserts the labor code 5 size bands only if the table has no labor code 5 row, so existing
    /// bands are never duplicated or overwritten.
    /// </summary>
    private void EnsureGlassRackHasLaborCode5Records()
    {
      var hasLaborCode5 = new Recordset();
      hasLaborCode5.CursorLocation = CursorLocationEnum.adUseClient;
      hasLaborCode5.Open("SELECT * FROM GlassRack WHERE iLaborCode = 5", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
      if (hasLaborCode5.EOF)
      {
        AddGlassRackRecord(hasLaborCode5, 5, 0, 50, 1);
        AddGlassRackRecord(hasLaborCode5, 5, 51, 100, 2);
        AddGlassRackRecord(hasLaborCode5, 5, 101, 139, 4);
        AddGlassRackRecord(hasLaborCode5, 5, 140, 159, 6);
        AddGlassRackRecord(hasLaborCode5, 5, 160, 179, 8);
        AddGlassRackRecord(hasLaborCode5, 5, 180, 219, 10);
        AddGlassRackRecord(hasLaborCode5, 5, 220, 239, 12);
        AddGlassRackRecord(hasLaborCode5, 5, 220, 239, 12);
        AddGlassRackRecord(hasLaborCode5, 5, 240, 259, 14);
        AddGlassRackRecord(hasLaborCode5, 5, 260, 279, 16);
        AddGlassRackRecord(hasLaborCode5, 5, 280, 299, 18);
        AddGlassRackRecord(hasLaborCode5, 5, 300, 500, 20);
      }
      hasLaborCode5.Close();
    }

    /// <summary>
    /// Appends one GlassRack band through the passed, writable recordset and saves it immediately
    /// with Update.
    /// </summary>
    private void AddGlassRackRecord(Recordset rs, int laborCode, int unitedInchesLowerLimit, int unitedInchesUpperLimit, float manCount)
    {
      rs.AddNew();
      rs.Fields["iLaborCode"].Value = laborCode;
      rs.Fields["iUnitedMin"].Value = unitedInchesLowerLimit;
      rs.Fields["iUnitedMax"].Value = unitedInchesUpperLimit;
      rs.Fields["pManCount"].Value = manCount;
      rs.Update();
    }

    private Version GetMasterVersion(Connection connection)
    {
      var recordset = new Recordset();
      recordset.CursorLocation = CursorLocationEnum.adUseClient;
      recordset.Open("SELECT sAppVersion FROM MasterInfo", connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      Version version = null;
      if (!recordset.EOF)
      {
        version = new Version(recordset.Fields["sAppVersion"].Value as string ?? "15.0.0.0");
      }
      else
      {
        version = new Version();
      }
      recordset.Close();
      return version;
    }

    /// <summary>
    /// Switches m_connection to the given connection and writes appVersion into sAppVersion of
    /// every MasterInfo row. GetMasterVersion runs first against the same connection.
    /// </summary>
    public void MigrateUserSettings(Connection connection, int userId, Version appVersion)
    {
      GetMasterVersion(connection);

      m_connection = connection;
      Execute("UPDATE MasterInfo SET sAppVersion='" + appVersion.ToString() + "'");
    }

    /// <summary>
    /// A form position counts as usable only when both dimensions are positive; zero or negative
    /// sizes are rejected.
    /// </summary>
    private bool FormPositionIsValid(FormPosition formPosition)
    {
      return formPosition.Width > 0 && formPosition.Height > 0;
    }

    /// <summary>
    /// Upgrades a vendor or backup database to appVersionString. It makes sure the version columns
    /// exist, runs the legacy updates only when the stored vendor version is older, and then runs
    /// every GUID-tracked and DbMigration step. Failures are logged and rewrapped with the original
    /// exception kept as the inner exception.
    /// </summary>
    public void EnsureVendorIsUpToDate(Connection connection, string appVersionString, bool bIsBackup = false)
    {
      if (connection == null) { throw new ArgumentNullException("connection"); }
      try
      {
        // Parsing is inside the try, so a malformed version string is logged and reported through
        // the same wrapped exception as any other failure.
        Version appVersion = new Version(appVersionString);

        m_connection = connection;

        // A backup database may lack VendorInfo entirely, so it gets the table with iAppVersion 0
        // before any version is read.
        if (bIsBackup)
        {
          EnsureBackupDbHasVersionColumns();
        }

        // sAppVersion must exist before VendorService reads the vendor version.
        if (!FieldExistsInTable(m_connection, "VendorInfo", "sAppVersion"))
        {
          AddTheStringAppVersionColumn();
        }

        MigrationService migrationService = new MigrationService();
        migrationService.Connection = connection;
        migrationService.EnsureMigrationHistoryTableExists();
        var migrationHistory = migrationService.FindAll();

        VendorService vendorService = new VendorService();
        vendorService.Connection = m_connection;

        var vendorVersion = vendorService.GetVersion();
        var vendorVersionNumber = GetAppVersionAsNumber(vendorVersion);

        if (vendorVersion < appVersion)
        {
          RunLegacyUpdates(connection, bIsBackup, vendorVersion, vendorVersionNumber);

          Execute("UPDATE VendorInfo SET iAppVersion=" + GetAppVersionAsNumber(appVersion));
          Execute("UPDATE VendorInfo SET sAppVersion='" + appVersion + "'");
        }

        // Migration added in 15.8.1.x
        AddVerticalTrimAtSillReceptorFieldToFramingSystems(migrationService, migrationHistory);
        // Migration added 15.9.0.0
        AddSupplierFieldToPartEntity(migrationService, migrationHistory);
        // Migration added 15.9.0.12
        AddJobSettingsFieldToJobSummary(migrationService, migrationHistory);
        // Migration added 15.9.0.19
        AddMarkupOverrideFields(migrationService, migrationHistory);
        // Migration added 15.9.0.22
        AddSpacingFieldsForComponentParts(migrationService, migrationHistory);
        // Migration added 15.9.0.23
        AddDoorJambFlatFillerComponents(migrationService, migrationHistory);
        // Migration added 15.9.1.30
        AddGlassHatchField(migrationService, migrationHistory, "JobGlass");
        // Migration added 15.9.1.32
        FixFillerUnderSideliteSetting(migrationService, migrationHistory);
        // Migration added 15.10.0.10
        FixCoralFinishFields(migrationService, migrationHistory);

        // 15.10.1.3
        if (!bIsBackup)
        {
          RemoveSpacesFromFinishNames(migrationService, migrationHistory);
        }
        // 15.10.1.15
        AddSupplierColumnToMiscJobParts(migrationService, migrationHistory);
        // 15.11.13
        IndexIdsInJobGlass(migrationService, migrationHistory);

        // These DbMigration objects go to migrationService.EnsureMigration in list order, after
        // the GUID migrations above.
        List<DbMigration> oneOffMigrations = new List<DbMigration>();
        oneOffMigrations.Add(new Migrations.CatalogFinishMigration());
        oneOffMigrations.Add(new Migrations.FinalPartsIdFinishNotesMigration());
        oneOffMigrations.Add(new Migrations.Mark0PricesAsUnsupportedMigration());
        oneOffMigrations.Add(new Migrations.PartSuffixMigration());
        oneOffMigrations.Add(new Migrations.AddLaborOverrideMigration());
        oneOffMigrations.Add(new Migrations.AddVendorSettingsMigration());
        oneOffMigrations.Add(new Migrations.AddElevationTypeMigration());
        oneOffMigrations.Add(new FendeVio.Data.Services.MSAccess.Migrations.CutListElevationCodeMigration());
        oneOffMigrations.Add(new FendeVio.Data.Services.MSAccess.Migrations.AddCleanupCutOptOutToParts());
        foreach (var migration in oneOffMigrations)
        {
          migrationService.EnsureMigration(migration);
        }

        // Runs last, after all schema migrations, using the current contents of Elevations,
        // DoorFrames and Doors.
        FixDoorJobIdReferences(migrationService, migrationHistory);
      }
      catch (System.Exception ex)
      {
        // The full exception text, including the stack trace, goes to the log, while the rethrown
        // message only carries ex.Message.
        oLogger.Error(ex.ToString());
        throw new System.Exception("Issue updating vendor database: " + Environment.NewLine + ex.Message, ex);
      }
    }

    /// <summary>
    /// Inside one transaction, re-derives each door frame's and door's JobID from its elevation.
    /// TryGetValue leaves correctJobId at 0 when the elevation is not in the map, and that case
    /// deletes the row. Any failure rolls back every change made here.
    /// </summary>
    private void FixDoorJobIdReferences(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("2ABF527E-42CD-4F73-B161-F300EB0207B7");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          // The whole elevation-to-job map is loaded first, so each door row needs only a
          // dictionary lookup instead of its own query.
          var elevationIdToJobIdMap = GetMapOfElevationIdsToJobIds();

          Recordset rs = new Recordset();
          // Rows with ElevID 0 or below are excluded, so doors that are not placed on an elevation
          // keep their JobID.
          rs.Open("SELECT [DoorFrameID], [ElevID], [JobID] From [DoorFrames] WHERE [ElevID] > 0", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
          while (!rs.EOF)
          {
            int doorFrameId = (int)rs.Fields["DoorFrameID"].Value;
            int elevationId = (int)rs.Fields["ElevID"].Value;
            int jobId = (int)rs.Fields["JobID"].Value;
            int correctJobId;
            elevationIdToJobIdMap.TryGetValue(elevationId, out correctJobId);
            
            // For example, a frame on elevation 7 whose elevation row no longer exists is deleted,
            // and one whose elevation belongs to job 12 while it points at job 9 is set to 12.
            if (correctJobId == 0)
            {
              Execute(string.Format("DELETE FROM [DoorFrames] WHERE [DoorFrameID] = {0}", doorFrameId));
            }
            else if (jobId != correctJobId)
            {
              Execute(string.Format("UPDATE [DoorFrames] SET [JobID] = {0} WHERE [DoorFrameID] = {1}", correctJobId, doorFrameId));
            }
            rs.MoveNext();
          }
          rs.Close();

          rs = new Recordset();
          rs.Open("SELECT [DoorID], [ElevID], [JobID] From [Doors] WHERE [ElevID] > 0", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
          while (!rs.EOF)
          {
            int doorId = (int)rs.Fields["DoorID"].Value;
            int elevationId = (int)rs.Fields["ElevID"].Value;
            int jobId = (int)rs.Fields["JobID"].Value;
            int correctJobId;
            elevationIdToJobIdMap.TryGetValue(elevationId, out correctJobId);

            if (correctJobId == 0)
            {
              Execute(string.Format("DELETE FROM [Doors] WHERE [DoorID] = {0}", doorId));
            }
            if (jobId != correctJobId)
            {
              Execute(string.Format("UPDATE [Doors] SET [JobID] = {0} WHERE [DoorID] = {1}", correctJobId, doorId));
            }
            rs.MoveNext();
          }
          rs.Close();

          // The commit covers the frame and door changes together, so either both tables are
          // corrected or neither is.
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Builds ElevID → JobID from every Elevations row. Dictionary.Add throws on a duplicate
    /// ElevID, and the (int) cast throws on a NULL, so either case fails the caller and rolls back
    /// its transaction.
    /// </summary>
    private Dictionary<int, int> GetMapOfElevationIdsToJobIds()
    {

      var idMap = new Dictionary<int, int>();

      var rs = OpenReadOnlyRecordset("SELECT JobID, ElevID FROM [Elevations]");

      while (!rs.EOF)
      {
        idMap.Add((int)rs.Fields["ElevID"].Value, (int)rs.Fields["JobID"].Value);
        rs.MoveNext();
      }

      rs.Close();

      return idMap;
    }

    /// <summary>
    /// Reports whether any of the three finish or price migrations is still pending, stopping at
    /// the first one that has not run. It also creates the migration history table if missing.
    /// </summary>
    public bool NeedsFinishPriceMigration(Connection connection)
    {
      MigrationService migrationService = new MigrationService();
      migrationService.Connection = connection;
      migrationService.EnsureMigrationHistoryTableExists();
      var migrationHistory = migrationService.FindAll();
      var oneOffMigrations = new List<DbMigration>
      {
        new Migrations.CatalogFinishMigration(),
        new Migrations.FinalPartsIdFinishNotesMigration(),
        new Migrations.Mark0PricesAsUnsupportedMigration()
      };
      foreach (var migration in oneOffMigrations)
      {
        if (!migrationService.HasMigrated(migration))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Adds indexes on ElevID and JobID in JobGlass and records the migration in the same
    /// transaction, so a failure leaves neither the indexes nor the history entry.
    /// </summary>
    private void IndexIdsInJobGlass(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var indexMigrationId = new Guid("7624637E-B1E5-42BB-BC9A-249B834E4BE7");
      if (!migrationHistory.Any(m => m.Id == indexMigrationId))
      {
        m_connection.BeginTrans();
        try
        {
          string tableName = "JobGlass";

          CreateIndexOnField(tableName, "ElevID");
          CreateIndexOnField(tableName, "JobID");

          migrationService.Insert(indexMigrationId.ToString());

          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Creates an index named IX_ plus the field name, for example IX_ElevID, unless some existing
    /// index of the table already covers that column.
    /// </summary>
    private void CreateIndexOnField(string tableName, string fieldName)
    {
      string indexName = "IX_" + fieldName;
      // In the adSchemaIndexes restriction array, position 4 is TABLE_NAME, so only this table's
      // index rows are returned.
      Recordset rs = m_connection.OpenSchema(SchemaEnum.adSchemaIndexes, new object[] { null, null, null, null, tableName });
      while (!rs.EOF)
      {
        var columnName = rs.Fields["COLUMN_NAME"].Value as string;
        // A match on any index, including a primary key or a multi-column index, counts as already
        // indexed.
        if (columnName == fieldName)
        {
          // Index already exists
          return;
        }
        rs.MoveNext();
      }
      string sql = "CREATE INDEX " + indexName + " ON " + tableName + " (" + fieldName + ")";
      Execute(sql);
    }

    /// <summary>
    /// Adds the column only if absent, then records the GUID so the check is skipped on later runs.
    /// </summary>
    private void AddSupplierColumnToMiscJobParts(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("54BA1B35-1169-42C7-8D16-6E406FB618EE");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        if (!FieldExistsInTable(m_connection, "MiscJobParts", "Supplier"))
        {
          Execute("ALTER TABLE [MiscJobParts] ADD COLUMN [Supplier] NVARCHAR(100)");
        }

        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Inside one transaction, finds finish names with surrounding spaces and re-points the
    /// elevations that use them by setting iFinishCol to the name's list position. For example, '
    /// Bronze ' at index 3 gives those elevations iFinishCol 3. The finish list is written back
    /// only if a name changed.
    /// </summary>
    private void RemoveSpacesFromFinishNames(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("1F2A6073-F0CC-4303-906B-3519D3D72DF1");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          var finishService = new FinishLegacyService(new VendorConnectionProvider(m_connection));
          var finishNames = finishService.Find();
          var array = finishNames.ToArray();
          bool finishesWereChanged = false;
          for (int i = 0; i < array.Length; i++)
          {
            var oldValue = array[i];
            var newValue = oldValue.Trim();
            if (oldValue != newValue)
            {
              // Update finish indexes on elevations
              Execute(string.Format("UPDATE [Elevations] SET [iFinishCol] = {0} WHERE [sFinishColor] = {1}", i, "'" + oldValue.Replace("'", "''") + "'")); 
              // Remove old spaces.
              finishesWereChanged = true;
            }
          }
          if (finishesWereChanged)
          {
            finishService.Update(finishNames);
          }

          migrationService.Insert(migrationId.ToString());
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Inside one transaction, drops iFinishField if present and makes sure iFinishCol is a small
    /// integer. Only when the column type had to change is iFinishCol recomputed from the position
    /// of each finish in the list.
    /// </summary>
    private void FixCoralFinishFields(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("EA6E6B16-4047-48EF-87FD-980A0F2DC35E");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          if (FieldExistsInTable(m_connection, "Elevations", "iFinishField"))
          {
            Execute("ALTER TABLE [Elevations] DROP COLUMN [iFinishField]");
          }
          // EnsureFieldIsType returns false after altering the column, which is the case where the
          // stored indexes are recomputed.
          if (!EnsureFieldIsType("Elevations", "iFinishCol", DataTypeEnum.adSmallInt))
          {
            var finishService = new FinishLegacyService(new VendorConnectionProvider(m_connection));
            var finishNames = finishService.Find();
            var array = finishNames.ToArray();
            for (int i = 0; i < array.Length; i++)
            {
              // The 'NoFinish' entry is skipped, so elevations with that finish keep whatever
              // iFinishCol they had.
              if(array[i] != "NoFinish")
              {
                Execute(string.Format("UPDATE [Elevations] SET [iFinishCol] = {0} WHERE [sFinishColor] = {1}", i, EscapedStringWithQuotes(array[i])));
              }
            }
          }
          migrationService.Insert(migrationId.ToString());
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Renders a SQL literal: null becomes the bare word NULL, and any other string is trimmed, has
    /// single quotes doubled and is wrapped in quotes. For example, "O'Neil " becomes 'O''Neil'.
    /// </summary>
    protected string EscapedStringWithQuotes(string s)
    {
      if (s == null)
      {
        return "NULL";
      }
      else
      {
        s = s.Trim().Replace("'", "''");
        return "'" + s + "'";
      }
    }
    
    /// <summary>
    /// Adds HatchPattern and FillColor to the named table if they are absent, then records the
    /// GUID, all in one transaction. The GUID is the same whichever table is passed.
    /// </summary>
    private void AddGlassHatchField(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory,
      string tableName)
    {
      var migrationId = new Guid("D167F241-4CF7-4F2A-96DD-E9680EE41157");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          if (!FieldExistsInTable(m_connection, tableName, "HatchPattern"))
          {
            Execute("ALTER TABLE ["+tableName+"] ADD COLUMN [HatchPattern] LONG");
          }
          if (!FieldExistsInTable(m_connection, tableName, "FillColor"))
          {
            Execute("ALTER TABLE [" + tableName + "] ADD COLUMN [FillColor] CHAR(8)");
          }

          migrationService.Insert(migrationId.ToString());
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Inside one transaction, registers component types 116 and 117, seeds flat-filler parts when
    /// the vendor has none, and adds SideliteFillerHandling derived from bFillerForSidelitesOnly.
    /// </summary>
    private void AddDoorJambFlatFillerComponents(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("BAE08ABF-965D-4263-89C2-AA9B6B81E399");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          // ComponentType may be absent in some databases, so the type rows are inserted only when
          // the table exists.
          if (TableExists(m_connection, "ComponentType"))
          {
            EnsureComponentTypeExists("Left DrJamb Flat Filler", 116, "From Stock");
            EnsureComponentTypeExists("Right DrJamb Flat Filler", 117, "From Stock");
          }

          // Parts are copied only when no frame has any 116 or 117 part yet, so a vendor who
          // already defined flat fillers is left unchanged.
          if (!CheckIfVendorHasAnyDoorJambFlatFillerDefined())
          {
            CopySideliteFillerPartsToFlatFillerPartsForSystemsWhereSidelitesOnlyIsNotTrue();
          }

          // The column is filled before it is made NOT NULL; altering it while rows hold NULL
          // would fail. Frames with bFillerForSidelitesOnly False get 1 and all others get 0.
          if (!FieldExistsInTable(m_connection, "DoorFrames", "SideliteFillerHandling"))
          {
            Execute("ALTER TABLE [DoorFrames] ADD COLUMN [SideliteFillerHandling] LONG");
            Execute("UPDATE [DoorFrames] SET [SideliteFillerHandling] = 0");
            Execute("UPDATE [DoorFrames] SET [SideliteFillerHandling] = 1 WHERE [bFillerForSidelitesOnly] = False");
            Execute("ALTER TABLE [DoorFrames] ALTER COLUMN [SideliteFillerHandling] LONG NOT NULL DEFAULT 0");
          }

          migrationService.Insert(migrationId.ToString());
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Re-derives SideliteFillerHandling inside one transaction. Frames whose 116 part shares its
    /// PartID with a component 82 part get 1, and every other frame with a component 82 part gets
    /// 0. Frames with neither keep their value.
    /// </summary>
    private void FixFillerUnderSideliteSetting(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("A3171B55-C8F8-4EDE-B0C3-E4891247F251");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        m_connection.BeginTrans();
        try
        {
          var handledDoorFrames = new HashSet<int>();

          FixFillerSettingsForNotSideliteOnly(handledDoorFrames);

          // Next, update door frames that found No sidelite onlys and no door jambs for sideslites
          var rs = OpenReadOnlyRecordset("SELECT df.[DoorFrameID], df.[bFillerForSidelitesOnly], df.[SideliteFillerHandling], cp.[PartID], cp.[ComponentID] FROM DoorFrameParts AS cp INNER JOIN DoorFrames AS df ON cp.DoorFrameID = df.DoorFrameID"
            + string.Format(" WHERE cp.ComponentID = {0}", 82));

          // handledDoorFrames holds the frames set to 1 by the first pass, so this loop only
          // resets frames that pass did not claim.
          while (!rs.EOF)
          {
            int doorFrameId = (int)rs.Fields["DoorFrameID"].Value;
            if (!handledDoorFrames.Contains(doorFrameId))
            {
              Execute(string.Format("UPDATE [DoorFrames] SET [SideliteFillerHandling] = 0 WHERE DoorFrameID = {0}", doorFrameId));
            }
            rs.MoveNext();
          }
          rs.Close();

          migrationService.Insert(migrationId.ToString());
          m_connection.CommitTrans();
        }
        catch
        {
          m_connection.RollbackTrans();
          throw;
        }
      }
    }

    /// <summary>
    /// Walks every door frame part with component 116 and sets SideliteFillerHandling to 1 when the
    /// same frame also has that PartID as component 82. Each such frame id is added to the passed
    /// set for the caller's second pass.
    /// </summary>
    private void FixFillerSettingsForNotSideliteOnly(HashSet<int> handledDoorFrames)
    {
      // First, look for a door jamp
      var rs = OpenReadOnlyRecordset("SELECT df.[DoorFrameID], df.[bFillerForSidelitesOnly], df.[SideliteFillerHandling], cp.[PartID], cp.[ComponentID] FROM DoorFrameParts AS cp INNER JOIN DoorFrames AS df ON cp.DoorFrameID = df.DoorFrameID" +
                                    string.Format(" WHERE cp.ComponentID = {0}", 116));
      while (!rs.EOF)
      {
        var enabled = rs.Fields["bFillerForSidelitesOnly"].Value;
        int doorFrameId = (int)rs.Fields["DoorFrameID"].Value;

        // When looking for a drjamb, make sure the part is the actual drjamb filler
        var rs2 = OpenReadOnlyRecordset(string.Format("SELECT * FROM DoorFrameParts WHERE DoorFrameID = {0}", doorFrameId)
        + string.Format(" AND ComponentID = {0}", 82)
        + string.Format(" AND PartID = {0}", rs.Fields["PartID"].Value));

        // A frame with several matching 116 parts is updated once per match. The HashSet ignores
        // the repeated adds.
        if (!rs2.EOF)
        {
          Execute(string.Format("UPDATE [DoorFrames] SET [SideliteFillerHandling] = 1 WHERE DoorFrameID = {0}", doorFrameId));
          handledDoorFrames.Add(doorFrameId);
        }

        rs2.Close();

        rs.MoveNext();
      }
      rs.Close();
    }

    /// <summary>
    /// Opens a client-side static read-only recordset on m_connection and logs the query first. The
    /// caller owns the recordset and must close it.
    /// </summary>
    private Recordset OpenReadOnlyRecordset(string query)
    {
      var rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      oLogger.Debug(query);
      rs.Open(query, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      return rs;
    }

    /// <summary>
    /// Inserts a ComponentType row only when no row has that ComponentID, so an existing row keeps
    /// its current name and application text. The strings are spliced in unescaped.
    /// </summary>
    private void EnsureComponentTypeExists(string typeName, int componentID, string applicationMethod)
    {
      var rs = new Recordset();
      string sql1 = string.Format("SELECT ComponentID FROM ComponentType WHERE ComponentID = {0}", componentID);
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      oLogger.Debug(sql1);
      rs.Open(sql1, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      var alreadyExists = !rs.EOF;
      rs.Close();
      if (!alreadyExists)
      {
        var sql2 = string.Format("INSERT INTO ComponentType (ComponentID, sType, sApplication) VALUES ({0}, '{1}', '{2}')", componentID, typeName, applicationMethod);

        object recordsAffected;
        // Runs directly on m_connection, so the statement still belongs to the caller's open
        // transaction.
        m_connection.Execute(sql2, out recordsAffected);
      }
    }

    /// <summary>
    /// For frames whose bFillerForSidelitesOnly is not True, copies every component 82 part as a
    /// 116 part and every component 85 part as a 117 part, keeping PartID, index, length adjustment
    /// and quantity. Spacing, end distance and edit date start as NULL.
    /// </summary>
    private void CopySideliteFillerPartsToFlatFillerPartsForSystemsWhereSidelitesOnlyIsNotTrue()
    {
      // A NULL bFillerForSidelitesOnly makes the <> True test unknown in SQL, so those frames are
      // not copied.
      var query = "SELECT [DoorFrames.DoorFrameID], [DoorFrameParts].* FROM [DoorFrames] INNER JOIN [DoorFrameParts] ON [DoorFrames].[DoorFrameID] = [DoorFrameParts].[DoorFrameID] WHERE [DoorFrames].[bFillerForSidelitesOnly] <> True "
                  + string.Format(" AND ([DoorFrameParts].[ComponentID] = {0} OR [DoorFrameParts].[ComponentID] = {1})", 82, 85);
      var rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      oLogger.Debug(query);
      rs.Open(query, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      while (!rs.EOF)
      {
        var currentPart = CreateDoorFramePartFromFields(rs.Fields);
        var originalComponentID = currentPart.ComponentId;
        // The query only returns 82 or 85, so any part that is not 82 is an 85 part and maps to
        // 117.
        if (originalComponentID == 82)
        {
          currentPart.ComponentId = 116;
        }
        else
        {
          currentPart.ComponentId = 117;
        }
        // Values are formatted straight into the INSERT with no quoting; every spliced field is
        // numeric.
        var insertQuery = "INSERT INTO [DoorFrameParts] (DoorFrameID, PartID, ComponentID, iItemIndex, pMoreLess, iQuantity, Spacing, DistanceFromTheEnds, dEditDate) "
                        + string.Format("VALUES ({0}, {1}, {2}, {3}, {4}, {5}, NULL, NULL, NULL)",
                          currentPart.SystemId,
                          currentPart.PartId,
                          currentPart.ComponentId,
                          currentPart.Index,
                          currentPart.LengthAdjustment,
                          currentPart.Quantity);
        object recordsAffected;
        m_connection.Execute(insertQuery, out recordsAffected);
        rs.MoveNext();
      }
      rs.Close();
    }

    /// <summary>
    /// Builds a ComponentPart from the current recordset row. A NULL or non-float pMoreLess becomes
    /// 0, and a NULL or non-short iQuantity becomes 1. The integer columns are cast directly, so a
    /// NULL there throws.
    /// </summary>
    private ComponentPart CreateDoorFramePartFromFields(Fields f)
    {
      var part = new ComponentPart();
      part.SystemId = (int)f["DoorFrameID"].Value;
      part.PartId = (int)f["PartID"].Value;
      part.LengthAdjustment = f["pMoreLess"].Value as float? ?? 0f;
      part.ComponentId = (int)f["ComponentID"].Value;
      part.Index = (int)f["iItemIndex"].Value;
      part.Quantity = f["iQuantity"].Value as short? ?? 1;
      return part;
    }

    /// <summary>
    /// Returns true as soon as any door frame part uses component 116 or 117, across all frames.
    /// </summary>
    private bool CheckIfVendorHasAnyDoorJambFlatFillerDefined()
    {
      var query = "SELECT [DoorFrameID] FROM [DoorFrameParts] " 
                  + string.Format("WHERE [DoorFrameParts].[ComponentID] = {0} ", 116)
                  + string.Format("OR [DoorFrameParts].[ComponentID] = {0}", 117);
      var rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      oLogger.Debug(query);
      rs.Open(query, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      bool vendorHasAnyParts = !rs.EOF;
      rs.Close();
      return vendorHasAnyParts;
    }

    /// <summary>
    /// Adds four CURRENCY override columns to JobSummary and records the GUID. There are no
    /// existence checks, so any column already present makes its ALTER fail.
    /// </summary>
    private void AddMarkupOverrideFields(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("51559AED-F20C-4924-9C7A-DEED5B34D408");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        AddCurrencyColumn("JobSummary", "StockTotalOverride");
        AddCurrencyColumn("JobSummary", "DoorTotalOverride");
        AddCurrencyColumn("JobSummary", "MiscTotalOverride");
        AddCurrencyColumn("JobSummary", "GlassTotalOverride");
        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Table and column names are bracketed but spliced directly into the statement.
    /// </summary>
    private void AddCurrencyColumn(string tableName, string columnName)
    {
      Execute("ALTER TABLE [" + tableName + "] ADD COLUMN [" + columnName + "] CURRENCY");
    }

    /// <summary>
    /// Adds Spacing and DistanceFromTheEnds to the three part tables. Columns already present are
    /// skipped, so a run interrupted after some columns were added can resume.
    /// </summary>
    private void AddSpacingFieldsForComponentParts(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("D32F64BE-6F4E-46AD-B96B-704527521AD6");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        AddDoubleColumn("FrameParts", "Spacing");
        AddDoubleColumn("FrameParts", "DistanceFromTheEnds");
        AddDoubleColumn("DoorParts", "Spacing");
        AddDoubleColumn("DoorParts", "DistanceFromTheEnds");
        AddDoubleColumn("DoorFrameParts", "Spacing");
        AddDoubleColumn("DoorFrameParts", "DistanceFromTheEnds");
        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Checks existence first so a repeated call leaves an existing column untouched.
    /// </summary>
    private void AddDoubleColumn(string tableName, string columnName)
    {
      if (!FieldExistsInTable(m_connection, tableName, columnName))
      { 
        Execute("ALTER TABLE [" + tableName + "] ADD COLUMN [" + columnName + "] DOUBLE");
      }
    }

    /// <summary>
    /// Adds a MEMO JsonData column to SystemDefaults if absent and records the GUID; the call is
    /// made on the master connection.
    /// </summary>
    private void AddJsonFieldToSystemDefaults(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("929E40AB-C781-4951-992C-429630883011");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        if (!FieldExistsInTable(m_connection, "SystemDefaults", "JsonData"))
        {
          Execute("ALTER TABLE [SystemDefaults] ADD COLUMN [JsonData] MEMO");
        }

        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Adds Supplier to both Parts and JobParts, each only if missing, then records the GUID.
    /// </summary>
    private void AddSupplierFieldToPartEntity(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("A1EAF699-AE62-4317-878C-54BEA08840BB");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        if (!FieldExistsInTable(m_connection, "Parts", "Supplier"))
        {
          Execute("ALTER TABLE [Parts] ADD COLUMN [Supplier] NVARCHAR(100)"); 
        }

        if (!FieldExistsInTable(m_connection, "JobParts", "Supplier"))
        {
          Execute("ALTER TABLE [JobParts] ADD COLUMN [Supplier] NVARCHAR(100)"); 
        }

        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Adds the Single VerticalTrimAtSillReceptor column to Frames if missing, then records the
    /// GUID.
    /// </summary>
    private void AddVerticalTrimAtSillReceptorFieldToFramingSystems(
      MigrationService migrationService, 
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("14089711-0DFA-48B8-8C77-CBBF902B17AB");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        if (!FieldExistsInTable(m_connection, "Frames", "VerticalTrimAtSillReceptor"))
        { 
          Execute("ALTER TABLE [Frames] ADD COLUMN [VerticalTrimAtSillReceptor] Single");
        }

        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Adds a MEMO Settings column to JobSummary if missing, then records the GUID.
    /// </summary>
    private void AddJobSettingsFieldToJobSummary(
      MigrationService migrationService,
      IEnumerable<Migration> migrationHistory)
    {
      var migrationId = new Guid("CB8FD4BF-88C5-48B5-8E19-C713BD28626B");
      if (!migrationHistory.Any(m => m.Id == migrationId))
      {
        if (!FieldExistsInTable(m_connection, "JobSummary", "Settings"))
        {
          Execute("ALTER TABLE [JobSummary] ADD COLUMN [Settings] MEMO"); 
        }

        migrationService.Insert(migrationId.ToString());
      }
    }

    /// <summary>
    /// Applies vendor schema and data steps in ascending threshold order. The integer gates use
    /// vendorVersionNumber (Minor*100+Build), so 15.3.6 gives 306 and runs only the steps at 307
    /// and above. Later gates compare the Version object. Steps that rewrite lookup or data rows
    /// are skipped for backups.
    /// </summary>
    private void RunLegacyUpdates(Connection connection, bool bIsBackup, Version vendorVersion, int vendorVersionNumber)
    {
      if (vendorVersionNumber < 30)
      {
        // Below 30, OldBackupDatabaseUpdates adds columns and fixes types that later steps expect
        // to exist.
        OldBackupDatabaseUpdates();
      }

      // Added 2008-08-27
      if (vendorVersionNumber < 207)
      {
        // Existing optimizer stock rows are carried over when the ID column is added.
        AddIdFieldToOptimizerStocksTable();
      }

      // Added 2008-11-05
      if (vendorVersionNumber < 210)
      {
        // Within this group the rename, new ID fields and type changes apply to every database,
        // while the WeatherSeal part type is only added to non-backups.
        RemovePeldavelNumberField();

        AddElevOptIdField();

        MakeHeadAndSillInterruptFieldsObsolete();

        if (!bIsBackup)
        {
          AddWeatherSealPartType();
        }

        ChangeUsedDropAndYieldFieldsToSingleType();
      }

      // Added 2009-01-11
      if (vendorVersionNumber < 306)
      {
        EnsureFrameTypeFieldIsRightSize();

        AddVerticalStopProfileField();

        AddHorizontalGlassAddToDaylightField();

        if (!bIsBackup)
        {
          AddNewPartTypes();
        }
      }

      // Added 2009-01-19
      const int removeDuplicatComponentTypes = 307;
      if (vendorVersionNumber < removeDuplicatComponentTypes && !bIsBackup)
      {
        // Removes the duplicated door jamb type rows only from non-backup databases.
        RemoveDuplicateComponentTypes();
      }

      // Added 2009-07-13
      const int hoursFieldAdded = 309;
      if (vendorVersionNumber < hoursFieldAdded)
      {
        AddHoursFieldToJobLaborTable();
      }

      // Added 2011-11-10
      const int uidLockFieldAdded = 400;
      if (vendorVersionNumber < uidLockFieldAdded)
      {
        // Component type renames are limited to non-backups, but old component parts are deleted
        // from every database.
        AddUidLockFieldToJobSummary();
        if (!bIsBackup)
        {
          FixComponentTypeIds();
        }
        RemoveOldComponentParts();
      }

      // Added 2011-11-30
      const int frameTypeChanged = 410;
      if (vendorVersionNumber < frameTypeChanged)
      {
        ChangeElevIDType();
      }

      // Added 2012-03-02
      const int doorFrameFillerSettingFieldAdded = 500;
      if (vendorVersionNumber < doorFrameFillerSettingFieldAdded)
      {
        AddDoorFrameFillerSettingField();
      }

      // Added 2012-06-07
      const int jobXAttributes = 600;
      if (vendorVersionNumber < jobXAttributes)
      {
        AddJobXAttributesFieldToJobSummary();
      }

      // Added 2012-09-28
      const int jobGlassUserFilter = 606;
      if (vendorVersionNumber < jobGlassUserFilter)
      {
        AddUserFilterFieldToJobGlass();

        if (bIsBackup)
        {
          // Only backups get the wider Doors.sDescription at this threshold.
          Execute("ALTER TABLE Doors ALTER COLUMN sDescription NVARCHAR(200)");
        }
      }

      // Added 2012-10-15
      if(vendorVersion < new Version("15.8.0.17"))
      {
        // The Code column must exist before AddElevationCodeFieldToOptimizerCuts adds the matching
        // optimizer columns.
        AddElevationCodeField();
        AddElevationCodeFieldToOptimizerCuts();

        // Special setup for PELDAVEL.
        string filePath = connection.GetDatabaseFilePath();
        // The part number rewrite runs only when the database file path contains one specific
        // folder name.
        if (filePath.IndexOf("CR Meltetec") >= 0)
        {
          FixPELDAVELPartNumbers();
        }
      }

      // Each AddForeignKey call first deletes orphaned child rows, so this block can remove data
      // that has no parent Elevations or JobSummary row.
      if (vendorVersion < new Version("15.8.0.25"))
      {
        AddForeignKey("elevOptimizerCuts", "ElevID", "Elevations", "ElevID");
        AddForeignKey("ElevUserCommands", "ElevID", "Elevations", "ElevID");
        AddForeignKey("SelPanels", "ElevID", "Elevations", "ElevID");
        AddForeignKey("JobMainLabor", "ElevID", "Elevations", "ElevID");
        AddForeignKey("JobGlazingLabor", "ElevID", "Elevations", "ElevID");
        AddForeignKey("Elevations", "JobID", "JobSummary", "JobID");
        AddForeignKey("JobParts", "JobID", "JobSummary", "JobID");
        AddForeignKey("JobGlass", "JobID", "JobSummary", "JobID");
        AddForeignKey("JobLabor", "JobID", "JobSummary", "JobID");
        AddForeignKey("JobMainLabor", "JobID", "JobSummary", "JobID");
        AddForeignKey("JobGlazingLabor", "JobID", "JobSummary", "JobID");
        AddForeignKey("MiscJobParts", "JobID", "JobSummary", "JobID");
        AddForeignKey("elevOptimizerCuts", "JobID", "JobSummary", "JobID");
        AddForeignKey("elevOptimizerStocks", "JobID", "JobSummary", "JobID");
        AddForeignKey("elevOptimizerLabels", "JobID", "JobSummary", "JobID");
        AddForeignKey("SelPanels", "JobID", "JobSummary", "JobID");
      }

      // Drops the JobGlass → Elevations key if some earlier version created it.
      if (vendorVersion < new Version("15.8.2"))
      {
        // This foreign key constraint was removed in 15.8.2 because it fails when customers have manually added jobglass records.
        RemoveForeignKey("JobGlass", "ElevID", "Elevations", "ElevID");
      }
      if ((vendorVersion >= new Version("15.8.0.0")) && (vendorVersion < new Version("15.8.2")) && !bIsBackup)
      {
        // Rescue JobGlass records that may have been added on the catalog page in prior versions
        var recoveryService = new JobGlassRecoveryService(this.oLogger);
        recoveryService.TryRecoveringManuallyAddedJobGlass(connection);
      }
      // The new column is set to 0 right after being added so that existing jobs do not hold NULL.
      if (vendorVersion <= new Version("15.8.4.0") && !FieldExistsInTable(m_connection, "JobSummary", "pSurchargeTaxRate"))
      {
        Execute("ALTER TABLE [JobSummary] ADD COLUMN [pSurchargeTaxRate] Single");
        Execute("UPDATE JobSummary SET pSurchargeTaxRate=0");
      }

      // The column is added for every database, but existing jobs only receive a default finish
      // outside backups.
      if (vendorVersion < new Version("15.9.0.23"))
      {
        if (!FieldExistsInTable(m_connection, "JobSummary", "DefaultFinish"))
        {
          AddDefaultFinishFieldToJobSummaryTable();
        }
        if (!bIsBackup)
        {
          this.UpdateDefaultFinishesOfJobs();
        }
      }
    }

    /// <summary>
    /// Backups without VendorInfo get the table; a backup that already has it is left alone.
    /// </summary>
    private void EnsureBackupDbHasVersionColumns()
    {
      if (!TableExists(m_connection, "VendorInfo"))
      {
        AddVersionTableAndColumnsToTheBackupDb();
      }
    }

    /// <summary>
    /// Creates VendorInfo with a single row whose iAppVersion is 0; sAppVersion is added separately
    /// afterwards.
    /// </summary>
    private void AddVersionTableAndColumnsToTheBackupDb()
    {
      Execute("CREATE TABLE VendorInfo (iAppVersion LONG)");
      Execute("INSERT INTO VendorInfo (iAppVersion) VALUES (0)");
    }

    private void AddTheStringAppVersionColumn()
    {
      Execute("ALTER TABLE VendorInfo ADD COLUMN sAppVersion VARCHAR(16)");
    }

    private void AddDefaultFinishFieldToJobSummaryTable()
    {
      Execute("ALTER TABLE [JobSummary] ADD COLUMN [DefaultFinish] NVARCHAR(50)");
    }

    /// <summary>
    /// Gives every job with a NULL DefaultFinish the finish of one of its elevations. When that
    /// finish is missing, blank or 'NoFinish', the first valid finish from the finish list is used
    /// instead. Returns early, before loading the finish list, when no job needs a value.
    /// </summary>
    private void UpdateDefaultFinishesOfJobs()
    {
      Recordset rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      var query = "SELECT [JobID],[DefaultFinish] FROM [JobSummary] WHERE [DefaultFinish] IS NULL";
      oLogger.Debug(query);
      rs.Open(query,
        m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
      // Check to see if any jobs with NULL default finish exist
      if (rs.EOF)
      {
        rs.Close();
        return; // none were found
      }

      var finishService = new FinishLegacyService(new VendorConnectionProvider(m_connection));
      // Looked up once, before the loop, because every unresolved job receives the same fallback
      // finish.
      string ValidFinish = finishService.Find().FirstValidFinish();

      while (!rs.EOF)
      {
        // Get the finish from an elevation
        int jobId = (int)rs.Fields["JobID"].Value;
        // The rs argument is not read; only jobId selects the elevation.
        string jobsFinish = GetJobFinishFromAnElevation(rs, jobId);
        if (string.IsNullOrWhiteSpace(jobsFinish) || jobsFinish == "NoFinish")
        {
          jobsFinish = ValidFinish;
        }

        rs.Fields["DefaultFinish"].Value = jobsFinish;
        rs.Update();

        rs.MoveNext();
      }
      rs.Close();
    }

    /// <summary>
    /// Returns sFinishColor of one elevation of the job, chosen by TOP 1 without ordering. A job
    /// without elevations or a non-string value yields null.
    /// </summary>
    private string GetJobFinishFromAnElevation(Recordset rs, int jobId)
    {
      Recordset rs2 = new Recordset();
      rs2.CursorLocation = CursorLocationEnum.adUseClient;
      var query = string.Format("SELECT TOP 1 [sFinishColor] FROM [Elevations] WHERE [JobID] = {0}", jobId);
      oLogger.Debug(query);
      rs2.Open(query, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      string finish = null;
      if (!rs2.EOF)
      {
        finish = rs2.Fields["sFinishColor"].Value as string;
      }
      rs2.Close();
      return finish;
    }

    /// <summary>
    /// Returns the FK_NAME of the first foreign key whose columns match, or null if none does. In
    /// the adSchemaForeignKeys restrictions, position 2 is PK_TABLE_NAME and position 5 is
    /// FK_TABLE_NAME.
    /// </summary>
    private string GetForeignKeyName(string sTableName, string sColumn, string sReferencedTable, string sReferencedColumn)
    {
      oLogger.Debug("Query Schema - Foreign Keys (" + sTableName + ", " + sReferencedTable + ")");
      Recordset rs = m_connection.OpenSchema(SchemaEnum.adSchemaForeignKeys, new object[] { null, null, sReferencedTable, null, null, sTableName });

      while (!rs.EOF)
      {
        if ((string)rs.Fields["FK_COLUMN_NAME"].Value == sColumn && (string)rs.Fields["PK_COLUMN_NAME"].Value == sReferencedColumn) { return rs.Fields["FK_NAME"].Value as string; }

        rs.MoveNext();
      }

      return null;
    }

    /// <summary>
    /// Drops the constraint only when the schema reports one matching these columns, so repeated
    /// calls do nothing.
    /// </summary>
    private void RemoveForeignKey(string table, string field, string referenceTable, string referenceField)
    {
      var name = AdodbExtensions.GetForeignKeyName(m_connection, oLogger, table, field, referenceTable, referenceField);
      if (name != null)
      {
        Execute("ALTER TABLE " + table + " DROP CONSTRAINT [" + name + "]");
      }
    }

    /// <summary>
    /// Adds the foreign key unless an identical relation exists. Orphans must be deleted first,
    /// because creating the constraint fails while any child row lacks a parent. Delete behaviour
    /// is CASCADE by default and SET NULL otherwise.
    /// </summary>
    private void AddForeignKey(string table, string field, string referenceTable, string referenceField, bool cascadeOnDelete = true, bool fieldIsRequired = true)
    {
      bool tableHasExpectedRelations = this.TableHasForeignKey(table, field, referenceTable, referenceField);

      if (tableHasExpectedRelations)
      {
        return;
      }

      // The LEFT JOIN keeps child rows whose parent is missing, and the IS NULL test selects
      // exactly those. For example, JobParts rows pointing at a deleted JobSummary JobID are
      // removed.
      Execute("DELETE [" + table + "].* FROM [" + table + "] LEFT JOIN [" + referenceTable + "] ON [" + table + "].[" + field + "] = [" + referenceTable + "].[" + referenceField + "] WHERE [" + referenceTable + "].[" + referenceField + "] IS NULL");
      Execute("ALTER TABLE [" + table + "] ADD FOREIGN KEY ([" + field + "]) REFERENCES [" + referenceTable + "]([" + referenceField + "]) ON DELETE " + (cascadeOnDelete ? "CASCADE" : "SET NULL"));
    }

    /// <summary>
    /// Adds ElevationCode and ElevationSortIndex to elevOptimizerCuts, each only when missing.
    /// </summary>
    private void AddElevationCodeFieldToOptimizerCuts()
    {
      // The adSchemaColumns restrictions are catalog, schema, table and column, so an empty result
      // means the column is absent.
      var rs = m_connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { null, null, "elevOptimizerCuts", "ElevationCode" });

      if (rs.EOF || rs.BOF)
      {
        Execute("ALTER TABLE [elevOptimizerCuts] ADD COLUMN [ElevationCode] NVARCHAR(4)");
      }
      if (!this.FieldExistsInTable(m_connection, "elevOptimizerCuts", "ElevationSortIndex"))
      {
        Execute("ALTER TABLE [elevOptimizerCuts] ADD COLUMN [ElevationSortIndex] INTEGER");
      }
    }

    /// <summary>
    /// Makes Elevations.Code a non-null NVARCHAR(4) defaulting to '?'. A missing column is added
    /// and filled, a nullable one is filled and tightened, and a non-null column without a default
    /// only gains the default. Failures are rethrown with the cause attached.
    /// </summary>
    private void AddElevationCodeField()
    {
      try
      {
        var rs = m_connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { null, null, "Elevations", "Code" });

        if (rs.EOF || rs.BOF)
        {
          Execute("ALTER TABLE [Elevations] ADD COLUMN [Code] NVARCHAR(4)");
          // Codes come from iElevSort when it lies between 1 and 9998, so a sort of 12 gives '12'.
          // Rows with 0 or 9999 fall through to '?'.
          Execute("UPDATE [Elevations] SET [Code] = CStr([iElevSort]) WHERE [Code] IS NULL AND iElevSort < 9999 AND iElevSort > 0");
          Execute("UPDATE [Elevations] SET [Code] = '?' WHERE [Code] IS NULL");
          Execute("ALTER TABLE [Elevations] ALTER COLUMN [Code] NVARCHAR(4) NOT NULL DEFAULT \"?\"");
        }
        else if (Convert.ToBoolean(rs.Fields["IS_NULLABLE"].Value))
        {
          // NULLs must be filled before the column becomes NOT NULL, or the ALTER fails on those
          // rows.
          Execute("UPDATE [Elevations] SET [Code] = CStr([iElevSort]) WHERE [Code] IS NULL AND iElevSort < 9999 AND iElevSort > 0");
          Execute("UPDATE [Elevations] SET [Code] = '?' WHERE [Code] IS NULL");
          Execute("ALTER TABLE [Elevations] ALTER COLUMN [Code] NVARCHAR(4) NOT NULL DEFAULT \"?\"");
        }
        else if (!Convert.ToBoolean(rs.Fields["COLUMN_HASDEFAULT"].Value))
        {
          // Reached only when the column already rejects NULL, so only the default needs adding.
          Execute("ALTER TABLE [Elevations] ALTER COLUMN [Code] NVARCHAR(4) NOT NULL DEFAULT \"?\"");
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Issue adding the Code column to the Elevations table.", ex);
      }
    }

    private int GetAppVersionAsNumber(Version appVersion)
    {
      return appVersion.Minor * 100 + appVersion.Build;
    }

    private void AddJobXAttributesFieldToJobSummary()
    {
      if (!FieldExistsInTable(m_connection, "JobSummary", "xAttributes"))
      {
        Execute("ALTER TABLE JobSummary ADD COLUMN xAttributes MEMO");
      }
    }

    private void AddUserFilterFieldToJobGlass()
    {
      if (!FieldExistsInTable(m_connection, "JobGlass", "sUserFilter"))
      {
        Execute("ALTER TABLE JobGlass ADD COLUMN sUserFilter CHAR(100)");
      }
    }

    private void ChangeElevIDType()
    {
      Execute("ALTER TABLE Elevations ALTER COLUMN FrameID Long");
    }

    /// <summary>
    /// Only rows with these exact id and name pairs are deleted; other rows with ids 46 and 47
    /// stay.
    /// </summary>
    private void RemoveDuplicateComponentTypes()
    {
      Execute("DELETE FROM ComponentType WHERE (ComponentID = 46 AND sType = 'Per Left DrJamb') OR (ComponentID = 47 AND sType = 'Per Right DrJamb')");
    }

    /// <summary>
    /// Returns at once if the ID column exists. Otherwise it copies every row into memory, empties
    /// the table, adds an auto-number primary key, and re-inserts the copies field by field.
    /// </summary>
    private void AddIdFieldToOptimizerStocksTable()
    {
      if (FieldExistsInTable(m_connection, "elevOptimizerStocks", "ID")) { return; }

      IStockListItemService service = new StockListItemService();
      service.Connection = m_connection;
      Recordset rs = service.FindAllAsRecordset();
      // Detaching the recordset keeps its rows in memory after DeleteAll empties the table.
      rs.ActiveConnection = null;

      service.DeleteAll();

      const string sqlLayout = "ALTER TABLE elevOptimizerStocks ADD COLUMN ID COUNTER(1,1) CONSTRAINT PrimaryKey PRIMARY KEY;";
      Execute(sqlLayout);
      Recordset rs2 = service.FindAllAsRecordset();

      // Fields are matched by name, so the new ID column is left for the database to number.
      while (!rs.EOF)
      {
        rs2.AddNew();
        for (int iFieldIndex = 0; iFieldIndex <= rs.Fields.Count - 1; iFieldIndex++)
        {
          rs2.Fields[rs.Fields[iFieldIndex].Name].Value = rs.Fields[iFieldIndex].Value;
        }
        rs.MoveNext();
      }

      // All buffered inserts are written in one batch.
      rs2.UpdateBatch(AffectEnum.adAffectAll);
      rs.Close();
      rs = null;
      rs2.Close();
      rs2 = null;
    }

    private void AddUidLockFieldToJobSummary()
    {
      if( FieldExistsInTable(m_connection, "JobSummary", "sLockedByUid")) { return; }

      const string sqlLayout = "ALTER TABLE JobSummary ADD COLUMN sLockedByUid VARCHAR(36)";
      Execute(sqlLayout);
    }

    /// <summary>
    /// Removes frame parts for component ids 45, 48, 49 and 50 in one statement.
    /// </summary>
    private void RemoveOldComponentParts()
    {
      Execute("DELETE FROM FrameParts WHERE ComponentID = 45 OR ComponentID = 48 OR ComponentID = 49 OR ComponentID = 50");
    }

    /// <summary>
    /// Overwrites the name and application of component ids 112 to 115, whatever text they held
    /// before.
    /// </summary>
    private void FixComponentTypeIds()
    {
      Execute("UPDATE ComponentType SET sType = 'Meeting Rail', sApplication = 'From Stock' WHERE ComponentID = 112");
      Execute("UPDATE ComponentType SET sType = 'Per Hoz 2', sApplication = 'Qty per Item' WHERE ComponentID = 113");
      Execute("UPDATE ComponentType SET sType = 'Per Hoz 3/4', sApplication = 'Qty per Item' WHERE ComponentID = 114");
      Execute("UPDATE ComponentType SET sType = 'WeatherStrip', sApplication = 'From Roll' WHERE ComponentID = 115");
    }

    private void AddHoursFieldToJobLaborTable()
    {
      if (FieldExistsInTable(m_connection, "JobLabor", "pHours"))
      {
        return;
      }

      const string fieldsLayout = "ALTER TABLE JobLabor ADD COLUMN pHours Single";
      const string defaultVal = "UPDATE JobLabor SET pHours = 0";
      Execute(fieldsLayout);
      Execute(defaultVal);
    }

    /// <summary>
    /// Widens Frames.sFrameType to 50 characters when its defined size is smaller. The size comes
    /// from the field metadata, so the check works even on an empty table.
    /// </summary>
    private void EnsureFrameTypeFieldIsRightSize()
    {
      Recordset rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;

      rs.Open("SELECT TOP 1 sFrameType FROM Frames", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);

      if (rs.Fields["sFrameType"].DefinedSize < 50)
      {
        Execute("ALTER TABLE Frames ALTER COLUMN sFrameType TEXT(50)");
      }

      rs.Close();
    }

    private void AddVerticalStopProfileField()
    {
      if (!FieldExistsInTable(m_connection, "DoorFrames", "pVertStopProfile"))
      {
        Execute("ALTER TABLE DoorFrames ADD COLUMN pVertStopProfile Single");
        Execute("UPDATE DoorFrames SET pVertStopProfile=0");
      }
    }

    private void AddHorizontalGlassAddToDaylightField()
    {
      if (!FieldExistsInTable(m_connection, "DoorFrames", "pHozGlAdd"))
      {
        Execute("ALTER TABLE DoorFrames ADD COLUMN pHozGlAdd Single");
        Execute("UPDATE DoorFrames SET pHozGlAdd=0");
      }
    }

    /// <summary>
    /// Inserts the extra part types only if 'SettingChair' is absent. If it exists, none of the
    /// other 16 names are checked or added.
    /// </summary>
    private void AddNewPartTypes()
    {
      Recordset rs = new Recordset();
      rs.Open("SELECT * FROM PartType WHERE sPartType='SettingChair'", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
      // AddNew moves on to a new buffered row each time, so the 17 rows are only written by the
      // UpdateBatch at the end.
      if (rs.EOF)
      {
        rs.AddNew();
        rs.Fields["sPartType"].Value = "SettingChair";

        rs.AddNew();
        rs.Fields["sPartType"].Value = "Anchor";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Baffle";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "DrillJig";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "EndCap";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "EndDam";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Isolator";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Paint";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "ShearBlock";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Splice";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "SpringClip";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "WaterDiverter";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "GlazingTape";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Sealant";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Tool";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "PrepCharge";
        rs.AddNew();
        rs.Fields["sPartType"].Value = "Bridge";
        rs.UpdateBatch(AffectEnum.adAffectAll);
      }
      rs.Close();
    }

    private void RemovePeldavelNumberField()
    {
      if (FieldExistsInTable(m_connection, "Parts", "sPELDAVELNumber"))
      {
        Execute("ALTER TABLE Parts DROP COLUMN sPELDAVELNumber");
      }
    }

    private void AddElevOptIdField()
    {
      if (!FieldExistsInTable(m_connection, "elevOptimizerCuts", "ElevOptID"))
      {
        Execute("ALTER TABLE elevOptimizerCuts ADD COLUMN ElevOptID COUNTER(1,1) CONSTRAINT PrimaryKey PRIMARY KEY;");
      }

      if (!TableExists(m_connection, "elevOptimizerLabels"))
      {
        Execute("CREATE TABLE elevOptimizerLabels (ID COUNTER(1,1)CONSTRAINT PrimaryKey PRIMARY KEY, ElevOptID LONG, sLabel NVARCHAR(50), iStockNum LONG, JobID LONG);");
      }
    }

    /// <summary>
    /// Sets both flags to True on every frame, whatever they held before.
    /// </summary>
    private void MakeHeadAndSillInterruptFieldsObsolete()
    {
      Execute("UPDATE Frames SET bVerticalsCutHead=True, bVerticalsCutSill=True");
    }

    private void AddWeatherSealPartType()
    {
      Recordset rs = new Recordset();
      rs.Open("SELECT * FROM PartType WHERE sPartType='WeatherSeal'", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
      if (rs.EOF)
      {
        rs.AddNew();
        rs.Fields["sPartType"].Value = "WeatherSeal";
        rs.Update();
      }
      rs.Close();
    }

    /// <summary>
    /// Only the type of pUsed is inspected; it decides whether pUsed, pDrop and pYield are all
    /// altered to SINGLE.
    /// </summary>
    private void ChangeUsedDropAndYieldFieldsToSingleType()
    {
      Recordset rs2 = new Recordset();
      rs2.Open("SELECT TOP 1 * FROM elevOptimizerStocks", m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      DataTypeEnum usedType = rs2.Fields["pUsed"].Type;
      rs2.Close();

      if (usedType != DataTypeEnum.adSingle)
      {
        Execute("ALTER TABLE elevOptimizerStocks ALTER COLUMN pUsed SINGLE");
        Execute("ALTER TABLE elevOptimizerStocks ALTER COLUMN pDrop SINGLE");
        Execute("ALTER TABLE elevOptimizerStocks ALTER COLUMN pYield SINGLE");
      }
    }

    /// <summary>
    /// Returns true when the column already has the required type. Otherwise it alters the column
    /// and returns false, which callers use to detect that a conversion happened. Only types mapped
    /// by GetDataTypeEnumName are accepted.
    /// </summary>
    private bool EnsureFieldIsType(string sTableName, string sFieldName, DataTypeEnum eRequiredType)
    {
      Recordset oRS = new Recordset();
      oRS.CursorLocation = CursorLocationEnum.adUseClient;

      oRS.Open("SELECT TOP 1 " + sFieldName + " FROM " + sTableName, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      DataTypeEnum eType = oRS.Fields[sFieldName].Type;
      oRS.Close();

      if (eType != eRequiredType)
      {
        Execute("ALTER TABLE " + sTableName + " ALTER COLUMN " + sFieldName + " " + GetDataTypeEnumName(eRequiredType));
        return false;
      }
      return true;
    }

    /// <summary>
    /// Maps four ADO types to Jet DDL names; adInteger becomes LONG and adSmallInt becomes SHORT.
    /// Any other type throws.
    /// </summary>
    private string GetDataTypeEnumName(DataTypeEnum eType)
    {
      switch (eType)
      {
        case DataTypeEnum.adSingle:
          return "SINGLE";
        case DataTypeEnum.adDouble:
          return "DOUBLE";
        case DataTypeEnum.adInteger:
          return "LONG";
        case DataTypeEnum.adSmallInt:
          return "SHORT";
        default:
          throw new Exception("Unsupported db DataType for GetDataTypeEnumName()");
      }
    }

    /// <summary>
    /// Catches up very old vendor databases. Each block adds a column only if absent and fills
    /// existing rows with 0, False or '' as a starting value.
    /// </summary>
    private void OldBackupDatabaseUpdates()
    {
      // The presence of pFabTimePerPanel alone decides whether both per-panel columns are added.
      if (!FieldExistsInTable(m_connection, "JobMainLabor", "pFabTimePerPanel"))
      {
        Execute("ALTER TABLE JobMainLabor ADD COLUMN pFabTimePerPanel Single");
        Execute("UPDATE JobMainLabor SET pFabTimePerPanel = 0");

        Execute("ALTER TABLE JobMainLabor ADD COLUMN pInstallPerPanel Single");
        Execute("UPDATE JobMainLabor SET pInstallPerPanel = 0");
      }

      EnsureFieldIsType("JobMainLabor", "pFacePressPlateTime", DataTypeEnum.adSingle);

      if (!FieldExistsInTable(m_connection, "Parts", "iHardwareCat"))
      {
        Execute("ALTER TABLE Parts ADD COLUMN iHardwareCat Long");
        Execute("UPDATE Parts SET iHardwareCat=0");
      }

      if (!FieldExistsInTable(m_connection, "JobParts", "iHardwareCat"))
      {
        Execute("ALTER TABLE JobParts ADD COLUMN iHardwareCat Long");
        Execute("UPDATE JobParts SET iHardwareCat=0");
      }

      if (!FieldExistsInTable(m_connection, "MiscJobParts", "iHardwareCat"))
      {
        Execute("ALTER TABLE MiscJobParts ADD COLUMN iHardwareCat Long");
        Execute("UPDATE MiscJobParts SET iHardwareCat=0");
      }

      if (!FieldExistsInTable(m_connection, "JobGlass", "sTypeLabel"))
      {
        Execute("ALTER TABLE JobGlass ADD COLUMN sTypeLabel nvarchar(10)");
        Execute("UPDATE JobGlass SET sTypeLabel=''");
      }

      if (!FieldExistsInTable(m_connection, "JobGlass", "iBlockHeight"))
      {
        Execute("ALTER TABLE JobGlass ADD COLUMN iBlockHeight Long");
        Execute("UPDATE JobGlass SET iBlockHeight=0");
      }

      if (!FieldExistsInTable(m_connection, "JobGlass", "iBlockWidth"))
      {
        Execute("ALTER TABLE JobGlass ADD COLUMN iBlockWidth Long");
        Execute("UPDATE JobGlass SET iBlockWidth=0");
      }

      EnsureFieldIsType("elevOptimizerStocks", "pStockLength", DataTypeEnum.adDouble);

      if (!FieldExistsInTable(m_connection, "Frames", "pDepth"))
      {
        Execute("ALTER TABLE Frames ADD COLUMN pDepth Single");
        Execute("UPDATE Frames SET pDepth=0");
      }

      if (!FieldExistsInTable(m_connection, "Frames", "bFavorites"))
      {
        Execute("ALTER TABLE Frames ADD COLUMN bFavorites Logical");
        Execute("UPDATE Frames SET bFavorites = False");
      }

      if (!FieldExistsInTable(m_connection, "Frames", "bAllStops"))
      {
        Execute("ALTER TABLE Frames ADD COLUMN bAllStops Logical");
        Execute("UPDATE Frames SET bAllStops = False");
      }
    }

    /// <summary>
    /// Converts the older per-option print scale rows into one ElevationPrintScale setting for
    /// every user who lacks that setting. Users who already have it are not touched.
    /// </summary>
    private void MigrateElevationPrintScaleSetting()
    {
      var service = new UserSettingsService();
      service.Connection = m_connection;
      // Get a list the users
      var users = new Recordset();
      users.CursorLocation = CursorLocationEnum.adUseClient;
      // Opens the Users table by name and collects all ids before closing it, so the per-user
      // migration runs without this recordset still open.
      users.Open("Users", m_connection, CursorTypeEnum.adOpenUnspecified, LockTypeEnum.adLockUnspecified);
      var userIDs = new List<int>();
      while (!users.EOF)
      {
        userIDs.Add((int)users.Fields["UserID"].Value);
        users.MoveNext();
      }
      users.Close();

      foreach (var userID in userIDs)
      { 
        // Check for stored elevation print scale settings
        var setting = service.FindStringSetting(userID, "ElevationPrintScale", null);
        if (setting == null)
        {
          // Migrate the settings for this userID
          MigrateUserElevationPrintScaleSetting(userID, service);
        }
      }

    }

    private void MigrateDrawingSettings()
    {
      if (TableExists(m_connection, "Settings"))
      {
        return;
      }
      var settingsService = new DrawingSettingsService{Connection = m_connection};

      settingsService.CreateTable();
    }

    /// <summary>
    /// Picks the print scale from the user's option rows whose iValue is nonzero, with a later row
    /// overriding an earlier one, and saves it as ElevationPrintScale. With no selected option the
    /// saved value is 0; for example an enabled optScale3Qtr saves '0.75'.
    /// </summary>
    private void MigrateUserElevationPrintScaleSetting(int iUserId, UserSettingsService oUserSettingsService)
    {
      Double pScale = 0;
      string sQuery = "SELECT * FROM UserSettings WHERE UserID = "+iUserId+" AND (sAction = 'optScaleCustom' OR sAction = 'optScale1Eight' OR sAction = 'optScale1Qtr' OR sAction = 'optScale3Eight' OR sAction = 'optScale1Half' OR sAction = 'optScale3Qtr' OR sAction = 'optScale1')";

      Recordset rs = new Recordset();
      rs.CursorLocation = CursorLocationEnum.adUseClient;
      rs.Open(sQuery, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
      Recordset oRS = rs;

      while (!rs.EOF)
      {
        // A non-Int32 or NULL iValue counts as 0, which leaves that option unselected.
        int iTemp = rs.Fields["iValue"].Value as int? ?? 0;
        string sAction = rs.Fields["sAction"].Value as string;

        if (sAction != null)
        switch (sAction)
        {
          case "optScale1Eight":
            if (iTemp != 0)
            {
              pScale = 0.125;
            }
            break;
          case "optScale1Qtr":
            if (iTemp != 0)
            {
              pScale = 0.25;
            }
            break;
          case "optScale3Eight":
            if (iTemp != 0)
            {
              pScale = 0.375;
            }
            break;
          case "optScale1Half":
            if (iTemp != 0)
            {
              pScale = 0.5;
            }
            break;
          case "optScale3Qtr":
            if (iTemp != 0)
            {
              pScale = 0.75;
            }
            break;
          case "optScale1":
            if (iTemp != 0)
            {
              pScale = 1;
            }
            break;
          // The custom option takes its number from the user's tnScaleCustomFactor row. A NULL
          // sSettingType parses as 1, and a missing row leaves the previous scale unchanged.
          case "optScaleCustom":
            if (iTemp != 0)
            {
              var rs2 = new Recordset();
              rs2.CursorLocation = CursorLocationEnum.adUseClient;
              var sQuery2 = "SELECT * FROM UserSettings WHERE UserID=" + iUserId + " AND sAction='tnScaleCustomFactor'";
              rs2.Open(sQuery2, m_connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
              // If custom scale is used, ensure it is a value
              if (!rs2.EOF)
              {
                pScale = Double.Parse(rs2.Fields["sSettingType"].Value as string ?? "1");
              }
              rs2.Close();
            }
            break;
        }

        rs.MoveNext();
      }
      rs.Close();

      // The setting is saved before the old rows are deleted, so a failed save leaves the old
      // option rows in place.
      oUserSettingsService.SaveSetting(iUserId, "ElevationPrintScale", pScale.ToString(), 0);

      // Remove all old settings
      string sCleanUp = "DELETE FROM UserSettings WHERE UserID = " + iUserId + " AND (sAction = 'optScale1Eight' OR sAction = 'optScale1Qtr' OR sAction = 'optScale3Eight' OR sAction = 'optScale1Half' OR sAction = 'optScale3Qtr' OR sAction = 'optScale1')";
      // This clears only this user's option rows and keeps optScaleCustom rows.
      Execute(sCleanUp);
    }

    /// <summary>
    /// Adds the flag with a default of True and also sets it on existing rows, since the default
    /// only applies to rows inserted later.
    /// </summary>
    private void AddDoorFrameFillerSettingField()
    {
      if (!FieldExistsInTable(m_connection, "DoorFrames", "bFillerForSidelitesOnly"))
      {
        Execute("ALTER TABLE DoorFrames ADD COLUMN bFillerForSidelitesOnly BIT DEFAULT True");
        Execute("UPDATE DoorFrames SET bFillerForSidelitesOnly = True");
      }
    }

    /// <summary>
    /// Adds a DOUBLE column only when it is missing, logging the statement before it runs.
    /// </summary>
    private void EnsureColumnExists_Double(string sTableName, string sColumnName)
    {
      if (!FieldExistsInTable(m_connection, sTableName, sColumnName))
      {
        string sQuery = "ALTER TABLE " + sTableName + " ADD COLUMN " + sColumnName + " DOUBLE";

        LogQuery(oLogger, sQuery);
        Execute(sQuery);
      }
    }

    /// <summary>
    /// Returns true when a foreign key from sTableName.sColumn to
    /// sReferencedTable.sReferencedColumn exists. It applies the same schema restriction as
    /// GetForeignKeyName and uses it to decide whether AddForeignKey can skip.
    /// </summary>
    private bool TableHasForeignKey(string sTableName, string sColumn, string sReferencedTable, string sReferencedColumn)
    {
      oLogger.Debug("Query Schema - Foreign Keys (" + sTableName + ", " + sReferencedTable + ")");
      Recordset rs = m_connection.OpenSchema(SchemaEnum.adSchemaForeignKeys, new object[] { null, null, sReferencedTable, null, null, sTableName });

      while (!rs.EOF)
      {
        if ((string)rs.Fields["FK_COLUMN_NAME"].Value == sColumn && (string)rs.Fields["PK_COLUMN_NAME"].Value == sReferencedColumn) { return true; }

        rs.MoveNext();
      }

      return false;
    }

    /// <summary>
    /// Rewrites part numbers for fixed PartIDs, deletes six duplicate parts, and points FrameParts
    /// rows at the kept ids. For example, FrameParts rows using 2287 are moved to 2286.
    /// </summary>
    private void FixPELDAVELPartNumbers()
    {
      Execute("UPDATE Parts SET sPartNumber='MS222000200' WHERE PartID=2286");
      Execute("UPDATE Parts SET sPartNumber='ST251' WHERE PartID=3071");
      Execute("UPDATE Parts SET sPartNumber='ST269' WHERE PartID=3081");
      Execute("UPDATE Parts SET sPartNumber='MS226' WHERE PartID=2291");
      Execute("UPDATE Parts SET sPartNumber='MS208' WHERE PartID=2281");
      Execute("UPDATE Parts SET sPartNumber='MS212' WHERE PartID=2283");
      Execute("UPDATE Parts SET sPartNumber='1P423' WHERE PartID=2107");
      Execute("UPDATE Parts SET sPartNumber='1P442' WHERE PartID=2108");
      Execute("UPDATE Parts SET sPartNumber='1P453' WHERE PartID=2110");
      Execute("UPDATE Parts SET sPartNumber='1P456' WHERE PartID=2111");
      Execute("DELETE FROM Parts WHERE PartID = 2287");
      Execute("DELETE FROM Parts WHERE PartID = 3072");
      Execute("DELETE FROM Parts WHERE PartID = 3082");
      Execute("DELETE FROM Parts WHERE PartID = 2292");
      Execute("DELETE FROM Parts WHERE PartID = 2282");
      Execute("DELETE FROM Parts WHERE PartID = 2284");
      Execute("UPDATE FrameParts SET PartID=2286 WHERE PartID=2287");
      Execute("UPDATE FrameParts SET PartID=3071 WHERE PartID=3072");
      Execute("UPDATE FrameParts SET PartID=3081 WHERE PartID=3082");
      Execute("UPDATE FrameParts SET PartID=2291 WHERE PartID=2292");
      Execute("UPDATE FrameParts SET PartID=2281 WHERE PartID=2282");
      Execute("UPDATE FrameParts SET PartID=2283 WHERE PartID=2284");
    }
  }
}
