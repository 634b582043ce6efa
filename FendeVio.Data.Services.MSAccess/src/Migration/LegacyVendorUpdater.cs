/*
 * Upgrades a vendor Access database in place through ADODB and Jet SQL. RunUpdates stores the
 * caller's connection in the shared m_connection field, which every private helper reads, so it
 * must be set before any helper runs. It first makes sure VendorInfo has an iAppVersion column,
 * then reads that version. Only when the version is below 30 does it run a long, fixed sequence:
 * add and fill columns, widen text columns, convert numeric types, seed part and component type
 * rows, and create the CoverPage table. Most steps are guarded by an existence, size or type
 * check, so a rerun skips work that is already done.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;

namespace FendeVio.Data.Services.MSAccess.Migration
{
	/// <summary>
	/// These attributes make the class creatable and callable from COM with a dual interface. The
	/// fixed Guid is its class identity, so changing it gives COM clients a different class.
	/// </summary>
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	[Guid("310E93D6-0117-43AC-8C56-F6FEF9A82F47")]
	public class LegacyVendorUpdater : UpdaterBase
	{
		#region Constructor

		public LegacyVendorUpdater(ILogger logger) : base(logger)
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Run vendor file updates to update database for latest release
		/// </summary>
		public void RunUpdates(Connection connection)
		{
			// The catch only rethrows, so any failing statement ends the run and reaches the
			// caller with its original stack. Changes already executed are not undone by this
			// method.
			try
			{
				// Every helper below reads this field instead of taking the connection as an
				// argument, so it must be assigned before the first helper call.
				m_connection = connection;

				//run version 14.4 updates - required as soon as we release 14.6 to ensure creation of new fields
				if (!FieldExistsInTable(m_connection, "VendorInfo", "iAppVersion"))
				{
					Execute("ALTER TABLE VendorInfo ADD COLUMN iAppVersion Integer");
					// Filling the new column with 0 means the version read just below comes back
					// as 0. That is under 30, so a database that lacked the column gets the whole
					// sequence.
					Execute("UPDATE VendorInfo SET iAppVersion=0");
				}

				// A version of 30 or more skips everything in this block. An empty VendorInfo
				// table yields 0, so the block runs.
				if (GetVendorLegacyVersion() < 30)
				{
					if (!FieldExistsInTable(m_connection, "VendorInfo", "dVersionDate"))
					{
						Execute("ALTER TABLE VendorInfo ADD COLUMN dVersionDate Date");
						Execute("UPDATE VendorInfo SET dVersionDate='01/01/2000'");
					}

					//add new fields to snapshot content table (was SelectedExtras table)
					if (!FieldExistsInTable(m_connection, "Frames", "pDepth"))
					{
						Execute("ALTER TABLE Frames ADD COLUMN pDepth Single");
						// Each added column is followed by an UPDATE because the existing rows
						// would otherwise hold Null in the new column.
						Execute("UPDATE Frames SET pDepth=0");
					}

					// This is called on every run below version 30. AddPartTypes decides for
					// itself whether to insert anything.
					AddPartTypes();

					//add new fields to item extras tables (JobParts & MiscJobParts)
					if (!FieldExistsInTable(m_connection, "JobParts", "iHardwareCat"))
					{
						// The PartID index is created only together with iHardwareCat. If the
						// index already exists without that column, this statement fails, which
						// stops all remaining updates and reaches the caller.
						Execute("CREATE INDEX PartID ON JobParts (PartID)");

						Execute("ALTER TABLE JobParts ADD COLUMN iHardwareCat Long");
						Execute("UPDATE JobParts SET iHardwareCat=0");
					}

					if (!FieldExistsInTable(m_connection, "MiscJobParts", "iHardwareCat"))
					{
						Execute("ALTER TABLE MiscJobParts ADD COLUMN iHardwareCat Long");
						Execute("UPDATE MiscJobParts SET iHardwareCat=0");
					}

					// Only pFabTimePerPanel is checked, but both columns are added under this
					// guard. The two are expected to be present or absent together.
					if (!FieldExistsInTable(m_connection, "JobMainLabor", "pFabTimePerPanel"))
					{
						//add new fields to job main labor table (JobMainLabor)
						Execute("ALTER TABLE JobMainLabor ADD COLUMN pFabTimePerPanel Single");
						Execute("UPDATE JobMainLabor SET pFabTimePerPanel = 0");

						Execute("ALTER TABLE JobMainLabor ADD COLUMN pInstallPerPanel Single");
						Execute("UPDATE JobMainLabor SET pInstallPerPanel = 0");
					}

					//ensure pFacePressPlateTime is single data type (created by an earlier version as Numeric)
					EnsureFieldIsSingleDataType(m_connection, "JobMainLabor", "pFacePressPlateTime");

					if (!FieldExistsInTable(m_connection, "JobGlass", "sTypeLabel"))
					{
						Execute("ALTER TABLE JobGlass ADD COLUMN sTypeLabel nvarchar(10)");
						Execute("UPDATE JobGlass SET sTypeLabel=''");
					}

					if (!FieldExistsInTable(m_connection, "JobGlass", "iBlockHeight"))
					{
						//add and populate iBlockHeight and iBlockWidth in JobGlass table
						Execute("ALTER TABLE JobGlass ADD COLUMN iBlockHeight Long");
						// This call must come after the ALTER because it writes the new column.
						// Every existing row gets the rounded-up even value of its pLengthY.
						UpdateBlockHeightOfAllGlass();
					}

					if (!FieldExistsInTable(m_connection, "JobGlass", "iBlockWidth"))
					{
						Execute("ALTER TABLE JobGlass ADD COLUMN iBlockWidth Long");
						// This call must come after the ALTER for the same reason. Each row's
						// iBlockWidth is derived from pLengthX.
						UpdateBlockWidthOfAllGlass();
					}

					if (!FieldExistsInTable(m_connection, "JobGlass", "iElevQty"))
					{
						//add and populate iElevQty in JobGlass table
						Execute("ALTER TABLE JobGlass ADD COLUMN iElevQty INTEGER");
						Execute("UPDATE JobGlass SET iElevQty = 0");
					}

					// No UPDATE follows, so existing rows keep Null in dEditDate. The same holds
					// for dEditTime and sAddedBy below.
					if (!FieldExistsInTable(m_connection, "JobGlass", "dEditDate"))
						Execute("ALTER TABLE JobGlass ADD COLUMN dEditDate DATE");

					if (!FieldExistsInTable(m_connection, "JobGlass", "dEditTime"))
						Execute("ALTER TABLE JobGlass ADD COLUMN dEditTime TIME");

					if (!FieldExistsInTable(m_connection, "JobGlass", "bSave"))
					{
						Execute("ALTER TABLE JobGlass ADD COLUMN bSave Logical");
						Execute("UPDATE JobGlass SET bSave = False");
					}

					if (!FieldExistsInTable(m_connection, "JobGlass", "ID"))
					{
						Execute("ALTER TABLE JobGlass ADD COLUMN ID AUTOINCREMENT");
						//does not add CONSTRAINT PRIMARYKEY UNIQUE NOT NULL
						Execute("CREATE INDEX ID ON JobGlass(ID) WITH PRIMARY");
					}

					if (!FieldExistsInTable(m_connection, "JobGlass", "iAddedQty"))
					{
						//add and populate iAddedQty in JobGlass table
						Execute("ALTER TABLE JobGlass ADD COLUMN iAddedQty Integer");
						Execute("UPDATE JobGlass SET iAddedQty = 0");
					}

					if (!FieldExistsInTable(m_connection, "elevOptimizerCuts", "dEditDate"))
						Execute("ALTER TABLE elevOptimizerCuts ADD COLUMN dEditDate DATE");

					if (!FieldExistsInTable(m_connection, "elevOptimizerCuts", "dEditTime"))
						Execute("ALTER TABLE elevOptimizerCuts ADD COLUMN dEditTime TIME");

					// This guard is the reverse of the others: FinishID is dropped only when it is
					// present.
					if (FieldExistsInTable(m_connection, "elevOptimizerCuts", "FinishID"))
						Execute("ALTER TABLE elevOptimizerCuts DROP COLUMN FinishID");

					if (!FieldExistsInTable(m_connection, "elevOptimizerCuts", "iFinishCol"))
					{
						Execute("ALTER TABLE elevOptimizerCuts ADD COLUMN iFinishCol INTEGER");
						Execute("UPDATE elevOptimizerCuts SET iFinishCol = 0");
					}
					if (!FieldExistsInTable(m_connection, "elevOptimizerCuts", "sAddedBy"))
						Execute("ALTER TABLE elevOptimizerCuts ADD COLUMN sAddedBy TEXT(50)");

					//ensure pStockLength is double data type (created by an earlier version as Numeric)
					EnsureFieldIsDoubleDataType(m_connection, "elevOptimizerStocks", "pStockLength");

					if (!FieldExistsInTable(m_connection, "elevOptimizerStocks", "dEditDate"))
						Execute("ALTER TABLE elevOptimizerStocks ADD COLUMN dEditDate DATE");

					if (!FieldExistsInTable(m_connection, "elevOptimizerStocks", "dEditTime"))
						Execute("ALTER TABLE elevOptimizerStocks ADD COLUMN dEditTime TIME");

					if (!FieldExistsInTable(m_connection, "elevOptimizerStocks", "iFinishCol"))
					{
						Execute("ALTER TABLE elevOptimizerStocks ADD COLUMN iFinishCol INTEGER");
						Execute("UPDATE elevOptimizerStocks SET iFinishCol = 0");
					}
					if (!FieldExistsInTable(m_connection, "elevOptimizerStocks", "sAddedBy"))
						Execute("ALTER TABLE elevOptimizerStocks ADD COLUMN sAddedBy TEXT(50)");

					//Doors Web Address, Details, Favorites
					if (!FieldExistsInTable(m_connection, "Doors", "sWebAddress"))
						Execute("ALTER TABLE Doors ADD COLUMN sWebAddress TEXT(255)");

					if (!FieldExistsInTable(m_connection, "Doors", "sTopRailDetLbl"))
						Execute("ALTER TABLE Doors ADD COLUMN sTopRailDetLbl TEXT(5), sBottomRailDetLbl TEXT(5), sMidRailDetLbl TEXT(5), sStileDetLbl TEXT(5), sPairCenterDetLbl TEXT(5)");

					//resize doors file path and description fields
					if (IsDefinedSize("Doors", "sTopRailFileName", 255))
					{
						Execute("ALTER TABLE Doors ALTER COLUMN sTopRailFileName TEXT(255)");
						Execute("ALTER TABLE Doors ALTER COLUMN sBottomRailFileName TEXT(255)");
						Execute("ALTER TABLE Doors ALTER COLUMN sMidRailFileName TEXT(255)");
						Execute("ALTER TABLE Doors ALTER COLUMN sStileFileName TEXT(255)");
						Execute("ALTER TABLE Doors ALTER COLUMN sPairCenterFileName TEXT(255)");
					}

					// Only a size below 200 triggers the resize, so a wider sDescription is never
					// shrunk.
					if (IsDefinedSize("Doors", "sDescription", 200))
						Execute("ALTER TABLE Doors ALTER COLUMN sDescription TEXT(200)");

					if (!FieldExistsInTable(m_connection, "Doors", "DefaultID"))
					{
						Execute("ALTER TABLE Doors ADD COLUMN DefaultID Long");
						Execute("UPDATE Doors SET DefaultID = 0");
					}

					if (!FieldExistsInTable(m_connection, "Doors", "bFavorites"))
					{
						Execute("ALTER TABLE Doors ADD COLUMN bFavorites Logical");
						Execute("UPDATE Doors SET bFavorites = False");
					}

					if (!FieldExistsInTable(m_connection, "SelPanels", "iQty"))
					{
						Execute("ALTER TABLE SelPanels ADD COLUMN iQty INTEGER");
						Execute("UPDATE SelPanels SET iQty = 1");
					}

					if (!FieldExistsInTable(m_connection, "SelPanels", "pPlusMinus"))
					{
						Execute("ALTER TABLE SelPanels ADD COLUMN pPlusMinus Single");
						Execute("UPDATE SelPanels SET pPlusMinus = 0");
					}

					if (!FieldExistsInTable(m_connection, "DoorFrames", "sWebAddress"))
						Execute("ALTER TABLE DoorFrames ADD COLUMN sWebAddress nvarchar(255)");

					if (!FieldExistsInTable(m_connection, "DoorFrames", "mNotes"))
						Execute("ALTER TABLE DoorFrames ADD COLUMN mNotes MEMO");

					if (!FieldExistsInTable(m_connection, "DoorFrames", "sDoorLeftJambDetLbl"))
						Execute("ALTER TABLE DoorFrames ADD COLUMN sDoorLeftJambDetLbl TEXT(5), sDoorRightJambDetLbl TEXT(5), sDoorHeadDetLbl TEXT(5), sDoorThresholdDetLbl TEXT (5)");

					//resize door frame file path and description fields
					if (IsDefinedSize("DoorFrames", "sDoorLeftJambFileName", 255))
					{
						Execute("ALTER TABLE DoorFrames ALTER COLUMN sDoorLeftJambFileName TEXT(255)");
						Execute("ALTER TABLE DoorFrames ALTER COLUMN sDoorRightJambFileName TEXT(255)");
						Execute("ALTER TABLE DoorFrames ALTER COLUMN sDoorHeadFileName TEXT(255)");
						Execute("ALTER TABLE DoorFrames ALTER COLUMN sDoorThresholdFileName TEXT(255)");
					}

					// This checks against 200 and resizes to 200, so a column already at 200 or
					// wider is left as it is.
					if (IsDefinedSize("DoorFrames", "sDescription", 200))
						Execute("ALTER TABLE DoorFrames ALTER COLUMN sDescription TEXT(200)");

					// The statement above adds sDoorThresholdDetLbl only when sDoorLeftJambDetLbl
					// is missing. This check covers a table that already has the first three
					// labels but not this one.
					if (!FieldExistsInTable(m_connection, "DoorFrames", "sDoorThresholdDetLbl"))
						Execute("ALTER TABLE DoorFrames ADD COLUMN sDoorThresholdDetLbl TEXT (5)");

					if (!FieldExistsInTable(m_connection, "DoorFrames", "DefaultID"))
					{
						Execute("ALTER TABLE DoorFrames ADD COLUMN DefaultID Long");
						Execute("UPDATE DoorFrames SET DefaultID = 0");
					}

					if (!FieldExistsInTable(m_connection, "DoorFrames", "bFavorites"))
					{
						Execute("ALTER TABLE DoorFrames ADD COLUMN bFavorites Logical");
						Execute("UPDATE DoorFrames SET bFavorites = False");
					}

					if (!FieldExistsInTable(m_connection, "Entrances", "bFavorites"))
					{
						Execute("ALTER TABLE Entrances ADD COLUMN bFavorites Logical");
						Execute("UPDATE Entrances SET bFavorites = False");
					}

					//Frames Web Address, Details, Favorites
					if (!FieldExistsInTable(m_connection, "Frames", "sWebAddress"))
					{
						Execute("ALTER TABLE Frames ADD COLUMN sWebAddress TEXT(255)");
					}

					// The guard tests sHorz1DetLbl, but the statement adds all eight label columns
					// at once.
					if (!FieldExistsInTable(m_connection, "Frames", "sHorz1DetLbl"))
						Execute("ALTER TABLE Frames ADD COLUMN sHeadDetLbl TEXT(5), sSillDetLbl TEXT(5), sHorz1DetLbl TEXT(5), sVertDetLbl TEXT(5), sLJambDetLbl TEXT(5), sRJambDetLbl TEXT(5), sHorz2DetLbl TEXT(5), sSystemDetLbl TEXT(5)");

					//resize frames file path and description fields
					if (IsDefinedSize("Frames", "sHeadFileName", 255))
					{
						Execute("ALTER TABLE Frames ALTER COLUMN sHeadFileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sSillFileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sHorz1FileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sVertFileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sLJambFileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sRJambFileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sHorz2FileName TEXT(255)");
						Execute("ALTER TABLE Frames ALTER COLUMN sSystemFileName TEXT(255)");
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

					// elevations add lineal
					if (!FieldExistsInTable(m_connection, "Elevations", "pLinealTotal"))
					{
						Execute("ALTER TABLE Elevations ADD COLUMN pLinealTotal DOUBLE");
						Execute("UPDATE Elevations SET pLinealTotal=0");
					}

					if (!FieldExistsInTable(m_connection, "Elevations", "pOriginalWidth"))
					{
						Execute("ALTER TABLE Elevations ADD COLUMN pOriginalWidth SINGLE");
						Execute("UPDATE Elevations SET pOriginalWidth=0");
					}

					if (!FieldExistsInTable(m_connection, "Elevations", "iFinishCol"))
					{
						Execute("ALTER TABLE Elevations ADD COLUMN iFinishCol INTEGER");
						// Unlike the other iFinishCol columns, which are filled with 0, Elevations
						// rows are filled with 1.
						Execute("UPDATE Elevations SET iFinishCol = 1");
					}

					//add Component Type
					// Runs before the three EnsureComponentTypeExists calls below. It sets the
					// rows with ComponentID 111 to 114 to fixed type names, or adds a row when an
					// ID is not found.
					FixComponentTypeIDs();
					EnsureComponentTypeExists("Meeting Rail", "From Stock");
					EnsureComponentTypeExists("Per Hoz 2", "Qty per Item");
					EnsureComponentTypeExists("Per Hoz 3/4", "Qty per Item");
					// After FixComponentTypeIDs, rows typed Meeting Rail, Per Hoz 2 and Per Hoz
					// 3/4 already exist, so the three calls above find them and insert nothing.
					// WeatherStrip is the only type these calls can add.
					EnsureComponentTypeExists("WeatherStrip", "From Roll");

					//add new cover sheet report fields
					if (!TableExists(m_connection, "CoverPage"))
						Execute("CREATE TABLE CoverPage (JobID int, bIs11x17 smallint, sProjectNameHeader1 nvarchar(50), sProjectNameHeader2 nvarchar(50), mProjectAddrHeader memo, mGlassShopHeader memo, sDrawnBy nvarchar(50), sGlazingContractor nvarchar(50), mProject memo, dDate date, dRevisionDate date, sProjectNumber nvarchar(50), sGeneralContractor nvarchar(50), sArchitect nvarchar(50), sNumberOfSheets nvarchar(4), sFrameScheduleHeader nvarchar(50), mFrameSchedule memo, sGlassScheduleHeader nvarchar(50), mGlassSchedule memo, sLegendsHeader nvarchar(50), mLegends memo, sGeneralNotesHeader nvarchar(50), mGeneralNotes memo, sContractNotesHeader nvarchar(50), mContractNotes memo, sMiscNotesHeader nvarchar(50), mMiscNotes memo, sIndexHeader nvarchar(50), mIndex memo, sDoorHardwareHeader nvarchar(50), mDoorHardware memo)");
				}
			}
			catch
			{
				throw;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Opens the whole ComponentType table once and, for IDs 111 to 114 in turn, overwrites
		/// sType and sApplication on the matching row. When an ID is not found, Find leaves the
		/// cursor at EOF, so AddNew inserts a row instead; this code sets no ComponentID on that
		/// row.
		/// </summary>
		private void FixComponentTypeIDs()
		{
			Recordset rs = new Recordset();
			rs.Open("ComponentType", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
			rs.Find("ComponentID = 111");
			if (rs.EOF) rs.AddNew();
			rs.Fields["sType"].Value = "Per Lite at WJ";
			rs.Fields["sApplication"].Value = "Qty per Item";
			rs.Update();
			// Find searches forward from the current row. Moving back to the first row before each
			// search keeps a match that lies before the row just updated from being missed.
			rs.MoveFirst();
			rs.Find("ComponentID = 112");
			if (rs.EOF) rs.AddNew();
			rs.Fields["sType"].Value = "Meeting Rail";
			rs.Fields["sApplication"].Value = "From Stock";
			rs.Update();
			rs.MoveFirst();
			rs.Find("ComponentID = 113");
			if (rs.EOF) rs.AddNew();
			rs.Fields["sType"].Value = "Per Hoz 2";
			rs.Fields["sApplication"].Value = "Qty per Item";
			rs.Update();
			rs.MoveFirst();
			rs.Find("ComponentID = 114");
			if (rs.EOF) rs.AddNew();
			rs.Fields["sType"].Value = "Per Hoz 3/4";
			rs.Fields["sApplication"].Value = "Qty per Item";
			rs.Update();
			rs.Close();
		}

		/// <summary>
		/// Seeds PartType with 19 type names, saved together by UpdateBatch. The presence of a
		/// DoorLeaf row alone decides: if it exists, nothing is added, even when other names are
		/// missing.
		/// </summary>
		private void AddPartTypes()
		{
			ADODB.Recordset rs = new ADODB.Recordset();
			rs.Open("SELECT * FROM PartType WHERE sPartType='DoorLeaf'", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
			//don't add them if already there
			if (rs.EOF)
			{
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorLeaf";

				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorHandle";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorLock";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorHinge";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorHardware";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorClosure";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorThreshold";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Screws";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "SettingBlock";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Clip";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "PressureBar";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Hardware";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DoorPackage";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "DrFramePkg";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "EntrancePkg";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Extrusion";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Gasket";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Caulking";
				rs.AddNew();
				rs.Fields["sPartType"].Value = "Silicone";
				rs.UpdateBatch();
			}
			rs.Close();
		}

		/// <summary>
		/// Inserts a ComponentType row only when no row has this sType. An existing row keeps its
		/// sApplication even when howApplied differs.
		/// </summary>
		private void EnsureComponentTypeExists(string componentTypeName, string howApplied = "From Stock")
		{
			ADODB.Recordset rs = new ADODB.Recordset();
			// Single quotes are doubled so the name stays one SQL literal. For example, Rail's
			// becomes 'Rail''s'.
			rs.Open("SELECT * FROM ComponentType WHERE sType = '" + (componentTypeName ?? string.Empty).Replace("'", "''") + "'", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
			if (rs.EOF)
			{
				rs.AddNew();
				rs.Fields["sType"].Value = componentTypeName;
				rs.Fields["sapplication"].Value = howApplied;
				rs.Update();
			}
			rs.Close();
		}

		/// <summary>
		/// Returns true when the column's defined size is smaller than size, not when it equals it.
		/// The whole table is opened read-only just to read that field's metadata.
		/// </summary>
		private bool IsDefinedSize(string tableName, string fieldName, int size)
		{
			Recordset rs = new Recordset();
			rs.Open(tableName, m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockReadOnly);
			bool check = rs.Fields[fieldName].DefinedSize < size;
			rs.Close();
			return check;
		}

		/// <summary>
		/// update all glass with block width
		/// </summary>
		private void UpdateBlockWidthOfAllGlass()
		{
			Recordset rs = new Recordset();
			rs.Open("JobGlass", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
			while (!rs.EOF)
			{
				rs.Fields["iBlockWidth"].Value = CalculateBlockSize(rs.Fields["pLengthX"].Value as double? ?? 0);
				rs.Update();
				rs.MoveNext();
			}
			rs.Close();
		}

		/// <summary>
		/// update all glass with block height
		/// </summary>
		private void UpdateBlockHeightOfAllGlass()
		{
			Recordset rs = new Recordset();
			rs.Open("JobGlass", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
			while (!rs.EOF)
			{
				rs.Fields["iBlockHeight"].Value = CalculateBlockSize(rs.Fields["pLengthY"].Value as double? ?? 0);
				rs.Update();
				rs.MoveNext();
			}
			rs.Close();
		}

		/// <summary>
		/// Calculate Block Size for given dimension
		/// </summary>
		/// <param name="value">Value to check size</param>
		/// <returns></returns>
		private int CalculateBlockSize(double value)
		{
			if (value % 2 != 0)
			{
				return (int)(Math.Floor(value / 2) * 2 + 2);
			}
			else
			{
				return (int)value;
			}
		}

		/// <summary>
		/// Ensure a field is single datatype
		/// </summary>
		/// <param name="m_connection"></param>
		/// <param name="tableName"></param>
		/// <param name="fieldName"></param>
		private void EnsureFieldIsSingleDataType(Connection m_connection, string tableName, string fieldName)
		{
			Recordset rs = new Recordset();
			rs.Open(tableName, m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockReadOnly);
			DataTypeEnum dataType = rs.Fields[fieldName].Type;
			rs.Close();

			//check for Single and update to single
			if (dataType != DataTypeEnum.adSingle)
				this.Execute("ALTER TABLE [" + tableName + "] ALTER COLUMN [" + fieldName + "] Single");
		}

		/// <summary>
		/// Ensure a field is double datatype
		/// </summary>
		/// <param name="m_connection"></param>
		/// <param name="tableName"></param>
		/// <param name="fieldName"></param>
		private void EnsureFieldIsDoubleDataType(Connection m_connection, string tableName, string fieldName)
		{
			Recordset rs = new Recordset();
			rs.Open(tableName, m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockReadOnly);
			DataTypeEnum dataType = rs.Fields[fieldName].Type;
			rs.Close();

			//check for Double and update to double
			if (dataType != DataTypeEnum.adDouble)
				Execute("ALTER TABLE [" + tableName + "] ALTER COLUMN [" + fieldName + "] Double");
		}

		/// <summary>
		/// Gets the Vendor database legacy version.
		/// </summary>
		/// <returns>Vendor database legacy version if set; otherwise zero in all other cases.</returns>
		private int GetVendorLegacyVersion()
		{
			int result = 0;

			Recordset rs = new Recordset();
			rs.Open("SELECT iAppVersion FROM VendorInfo", m_connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockReadOnly);
			if (!rs.EOF)
			{
				result = (int)rs.Fields["iAppVersion"].Value;
			}
			rs.Close();
			return result;
		}

		#endregion
	}
}
