-- Schema of the master database (Master.mdb): users, their catalogs (vendors), defaults and settings,
-- company, customers, glass types and the labor templates. Rebuilt from the SQL of the data services
-- and the migrations; see Vendor.sql for the types.

CREATE TABLE [MasterInfo] ([ID] VARCHAR(36), [sAppVersion] VARCHAR(16));

CREATE TABLE [MigrationHistory] ([Id] VARCHAR(36) CONSTRAINT PrimaryKey PRIMARY KEY, [DateCompleted] DATETIME NOT NULL);

CREATE TABLE [Users] (
    [UserID] INTEGER PRIMARY KEY AUTOINCREMENT, [sUid] VARCHAR(36), [sUserName] VARCHAR(50), [sFirstName] VARCHAR(50), [sLastName] VARCHAR(50),
    [sJobTitle] VARCHAR(50), [sEmail] VARCHAR(255), [sPhone] VARCHAR(50), [sFax] VARCHAR(50), [ElevID] INTEGER, [LicenseEmail] VARCHAR(254)
);

CREATE TABLE [Vendors] (
    [VendorID] INTEGER PRIMARY KEY AUTOINCREMENT, [sVendorName] VARCHAR(255), [sVendorPath] VARCHAR(255), [sUid] VARCHAR(36), [dLastOpened] DATETIME
);

CREATE TABLE [SystemDefaults] (
    [pAddToStock] SINGLE, [pSawCutAllowance] SINGLE, [pAddToArch] SINGLE, [pDefMetalSurchargeRate] SINGLE, [pDefGlassSurchargeRate] SINGLE,
    [pDefStockMarkupRate] SINGLE, [pDefDoorMarkupRate] SINGLE, [pDefMiscPartsMarkupRate] SINGLE, [pDefGlassMarkupRate] SINGLE,
    [pDefLaborMarkupRate] SINGLE, [pDefOtherCostsMarkupRate] SINGLE, [pDefStockTaxRate] SINGLE, [pDefDoorTaxRate] SINGLE,
    [pDefMiscPartsTaxRate] SINGLE, [pDefGlassTaxRate] SINGLE, [pDefLaborTaxRate] SINGLE, [pDefOtherCostsTaxRate] SINGLE,
    [bStockLengthCalc] BIT, [bUseMetric] BIT, [bShowFeet] BIT, [iImperialAccuracy] SMALLINT, [bOneElevPerSheet] BIT, [bMaxElevPerSheet] BIT,
    [bOneDetailPerSheet] BIT, [bMaxDetailPerSheet] BIT, [bLandscape] BIT, [bDwg] BIT, [bOpenLastJob] BIT, [iRoundPanel] SMALLINT,
    [mCompanyNotes] LONGTEXT, [mCompanyExclusions] LONGTEXT, [UserID] INTEGER, [dEditDate] DATETIME, [pDefSurchargeTaxRate] SINGLE,
    [JsonData] LONGTEXT
);

CREATE TABLE [UserSettings] ([UserID] INTEGER, [sFormName] VARCHAR(50), [sAction] VARCHAR(50), [sSettingType] VARCHAR(255), [iValue] INTEGER);

CREATE TABLE [Settings] ([userId] INTEGER NOT NULL, [group] VARCHAR(20) NOT NULL, [data] LONGTEXT NOT NULL);

CREATE TABLE [Company] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [sCompany] VARCHAR(255), [sOwnerName] VARCHAR(255), [sContractorLic] VARCHAR(50),
    [sAddress1] VARCHAR(255), [sAddress2] VARCHAR(255), [sAddress3] VARCHAR(255), [sPhone] VARCHAR(50), [sFax] VARCHAR(50),
    [sEmail] VARCHAR(255), [sWebAddress] VARCHAR(255)
);

CREATE TABLE [Customers] (
    [CustID] INTEGER PRIMARY KEY AUTOINCREMENT, [sCompany] VARCHAR(255), [sContact] VARCHAR(255), [sBusinessType] VARCHAR(50),
    [sPhone] VARCHAR(50), [sFax] VARCHAR(50), [sMobile] VARCHAR(50), [sEmail] VARCHAR(255),
    [sAddress1] VARCHAR(255), [sAddress2] VARCHAR(255), [sAddress3] VARCHAR(255), [mNotes] LONGTEXT
);

CREATE TABLE [GlassTypes] ([Id] INTEGER PRIMARY KEY AUTOINCREMENT, [sType] VARCHAR(50));

CREATE TABLE [Glass] (
    [GlassID] INTEGER PRIMARY KEY AUTOINCREMENT, [UserID] INTEGER, [sDescription] VARCHAR(255), [sGlassType] VARCHAR(50), [sTypeLabel] VARCHAR(10),
    [sSupplier] VARCHAR(100), [sColor] VARCHAR(25), [pThickness] SINGLE, [pPrice] CURRENCY, [pDiscountQty] SINGLE, [pMinBlockArea] SINGLE,
    [iLaborCode] SMALLINT, [bInsulated] BIT, [FillColor] VARCHAR(50), [HatchPattern] INTEGER, [bFavorites] BIT, [dEditDate] DATETIME
);

CREATE TABLE [GlassRack] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [iLaborCode] INTEGER, [iUnitedMin] INTEGER, [iUnitedMax] INTEGER, [pManCount] SINGLE);

CREATE TABLE [MainLabor] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [sFrameType] VARCHAR(50),
    [cFabRate] CURRENCY, [cInstallRate] CURRENCY, [cGlazingRate] CURRENCY, [cMiscRate] CURRENCY,
    [pTimePerCut] SINGLE, [pFabTimePerJoint] SINGLE, [pFabTimePerElev] SINGLE, [pFabTimePerPanel] SINGLE,
    [pInstallPerJoint] SINGLE, [pInstallPerElev] SINGLE, [pInstallPerPanel] SINGLE, [pFacePressPlateTime] SINGLE,
    [pSingleDrnTFab] SINGLE, [pSingleDrnTInstall] SINGLE, [pSingleDrwTFab] SINGLE, [pSingleDrwTInstall] SINGLE,
    [pPairDrnTFab] SINGLE, [pPairDrnTInstall] SINGLE, [pPairDrwTFab] SINGLE, [pPairDrwTInstall] SINGLE,
    [pDoorAdjust] SINGLE, [pDrHrdwrFab] SINGLE, [pDrHrdwrInstall] SINGLE, [pAddedVinylInstall] SINGLE, [pGlassCutting] SINGLE,
    [pPerimeterCaulk] SINGLE, [pAddedCaulking] SINGLE, [pStructuralSealant] SINGLE, [pMiscClipsPutty] SINGLE, [pBreakMetalInstall] SINGLE,
    [pMiscElevLabor] SINGLE
);

CREATE TABLE [GlazingMen] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [TypeID] INTEGER, [sFrameType] VARCHAR(50), [pManCount] SINGLE, [pMinutes] SINGLE);

CREATE TABLE [DefaultCoverPage] (
    [JobID] INTEGER, [bIs11x17] BIT, [sProjectNameHeader1] VARCHAR(50), [sProjectNameHeader2] VARCHAR(50), [mProjectAddrHeader] LONGTEXT,
    [mGlassShopHeader] LONGTEXT, [sDrawnBy] VARCHAR(50), [sGlazingContractor] VARCHAR(50), [mProject] LONGTEXT, [dDate] DATETIME,
    [dRevisionDate] DATETIME, [sProjectNumber] VARCHAR(50), [sGeneralContractor] VARCHAR(50), [sArchitect] VARCHAR(50), [sNumberOfSheets] VARCHAR(4),
    [sFrameScheduleHeader] VARCHAR(50), [mFrameSchedule] LONGTEXT, [sGlassScheduleHeader] VARCHAR(50), [mGlassSchedule] LONGTEXT,
    [sLegendsHeader] VARCHAR(50), [mLegends] LONGTEXT, [sGeneralNotesHeader] VARCHAR(50), [mGeneralNotes] LONGTEXT,
    [sContractNotesHeader] VARCHAR(50), [mContractNotes] LONGTEXT, [sMiscNotesHeader] VARCHAR(50), [mMiscNotes] LONGTEXT,
    [sIndexHeader] VARCHAR(50), [mIndex] LONGTEXT, [sDoorHardwareHeader] VARCHAR(50), [mDoorHardware] LONGTEXT
);
