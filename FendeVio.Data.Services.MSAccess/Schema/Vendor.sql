-- Schema of a vendor catalog database (one per vendor), rebuilt from the SQL of the data services and the
-- migrations. Column types are the Access types the code reads them as: SINGLE (float), DOUBLE,
-- SMALLINT (short), INTEGER (int), CURRENCY (decimal), BIT (bool), DATETIME, VARCHAR/LONGTEXT (string).
-- An AutoNumber key is INTEGER PRIMARY KEY AUTOINCREMENT.

CREATE TABLE [VendorInfo] (
    [VendorID] SMALLINT, [sVendorName] VARCHAR(255), [sAddress1] VARCHAR(255), [sAddress2] VARCHAR(255), [sAddress3] VARCHAR(255),
    [sContact] VARCHAR(255), [sPhone] VARCHAR(50), [sFax] VARCHAR(50), [sEmail] VARCHAR(255), [sWebSite] VARCHAR(255),
    [pAddToStock] VARCHAR(50), [sAppVersion] VARCHAR(16), [iAppVersion] INTEGER, [dVersionDate] DATETIME, [UseStockLengthSuffix] BIT
);

CREATE TABLE [Settings] ([Data] LONGTEXT);

CREATE TABLE [MigrationHistory] ([Id] VARCHAR(36) CONSTRAINT PrimaryKey PRIMARY KEY, [DateCompleted] DATETIME NOT NULL);

CREATE TABLE [JobSummary] (
    [JobID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobCustID] INTEGER, [ArchitectID] INTEGER, [ContractorID] INTEGER, [UserID] INTEGER,
    [sJobName] VARCHAR(255), [sStatus] VARCHAR(50), [sEstimator] VARCHAR(100), [sEstimatorEmail] VARCHAR(255), [sEstimatorPhone] VARCHAR(50),
    [sLockedByUid] VARCHAR(36), [dBidDate] DATETIME, [dEditDate] DATETIME, [bHold] BIT, [bJob1Color] BIT, [bHighYieldOptimize] BIT,
    [DefaultFinish] VARCHAR(50), [iCuts] INTEGER, [iElevCount] SMALLINT, [iTotalJoints] INTEGER,
    [pJobArea] SINGLE, [pJobPerimeter] SINGLE, [pTotalManUnits] SINGLE,
    [mNotes] LONGTEXT, [mExclusions] LONGTEXT, [mSectionBid] LONGTEXT, [xAttributes] LONGTEXT, [Settings] LONGTEXT,
    [cStockTotal] CURRENCY, [cGlassTotal] CURRENCY, [cDoorTotal] CURRENCY, [cMiscPartsTotal] CURRENCY, [cLaborTotal] CURRENCY,
    [cAddToMaterial] CURRENCY, [cAddToLabor] CURRENCY, [cOtherCosts] CURRENCY, [cRentalCosts] CURRENCY, [cSubcontractorCosts] CURRENCY,
    [StockTotalOverride] CURRENCY, [GlassTotalOverride] CURRENCY, [DoorTotalOverride] CURRENCY, [MiscTotalOverride] CURRENCY, [JobLaborOverride] CURRENCY,
    [pStockMarkupRate] SINGLE, [pStockTaxRate] SINGLE, [pGlassMarkupRate] SINGLE, [pGlassTaxRate] SINGLE,
    [pDoorMarkupRate] SINGLE, [pDoorTaxRate] SINGLE, [pMiscPartsMarkupRate] SINGLE, [pMiscPartsTaxRate] SINGLE,
    [pLaborMarkupRate] SINGLE, [pLaborTaxRate] SINGLE, [pOtherMarkupRate] SINGLE, [pOtherCostsTaxRate] SINGLE,
    [pGlassSurchargeRate] SINGLE, [pMetalSurchargeRate] SINGLE, [pSurchargeTaxRate] SINGLE
);

CREATE TABLE [Elevations] (
    [ElevID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [FrameID] INTEGER, [FinishID] INTEGER, [UserID] INTEGER,
    [Code] VARCHAR(6) NOT NULL DEFAULT '?', [Type] INTEGER NOT NULL DEFAULT 0, [sElevName] VARCHAR(255), [sElevWidth] VARCHAR(50), [sElevHeight] VARCHAR(50),
    [pElevWidth] DOUBLE, [pElevHeight] DOUBLE, [pOriginalWidth] SINGLE, [iNumPanels] SMALLINT, [iRows] SMALLINT, [iQuantity] INTEGER,
    [iElevSort] SMALLINT, [iFinishCol] SMALLINT, [sFinishColor] VARCHAR(50), [lCuts] INTEGER, [lJoints] INTEGER, [lGlassCount] INTEGER,
    [lUnitAccuracy] INTEGER, [pFrameArea] SINGLE, [pFramePerimeter] SINGLE, [pGlassArea] DOUBLE, [pGlassPerimeter] DOUBLE,
    [pDoorArea] DOUBLE, [pDoorPerimeter] DOUBLE, [pLinealTotal] DOUBLE, [pFabManUnits] SINGLE, [pInstallManUnits] SINGLE,
    [iSDoornTCount] SMALLINT, [iSDoorwTCount] SMALLINT, [iPDoornTCount] SMALLINT, [iPDoorwTCount] SMALLINT,
    [pVertCut0] SINGLE, [pVertCut1] SINGLE, [pVertCut2] SINGLE, [pVertCut3] SINGLE, [pVertCut4] SINGLE,
    [pVertCut5] SINGLE, [pVertCut6] SINGLE, [pVertCut7] SINGLE, [pVertCut8] SINGLE, [pVertCut9] SINGLE, [dEditDate] DATETIME
);

CREATE TABLE [ElevUserCommands] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ElevID] INTEGER, [JobID] INTEGER, [sComType] VARCHAR(50), [iComIndex] INTEGER,
    [Pan1] SMALLINT, [Pan2] SMALLINT, [Qty] SMALLINT, [Wth] VARCHAR(50), [Y1] SINGLE, [Y2] SINGLE,
    [Alt1] VARCHAR(255), [Alt2] VARCHAR(255), [bAlternate] BIT, [sLabel] VARCHAR(50)
);

CREATE TABLE [Frames] (
    [FrameID] INTEGER PRIMARY KEY AUTOINCREMENT, [DefaultFrameID] INTEGER, [ElevID] INTEGER, [JobID] INTEGER, [UserID] INTEGER,
    [sFrameType] VARCHAR(50), [sDescription] VARCHAR(255), [sGlazingMethod] VARCHAR(50), [sGlassPosition] VARCHAR(50),
    [pProfile] SINGLE, [pHeadProfile] SINGLE, [pSillProfile] SINGLE, [pHorizontalProfile] SINGLE, [pHoriz2Profile] SINGLE, [pHoriz3Profile] SINGLE,
    [pHoriz4Profile] SINGLE, [pVerticalProfile] SINGLE, [pLeftJambProfile] SINGLE, [pRightJambProfile] SINGLE,
    [bHasHeadRecept] BIT, [pHeadReceptProfile] SINGLE, [bHasSillRecept] BIT, [pSillReceptProfile] SINGLE,
    [pDepth] SINGLE, [pGlassThickness] SINGLE, [pAddVertDaylight] SINGLE, [pAddHozDaylight] SINGLE, [pAddHdDaylight] SINGLE,
    [pAddSillDaylight] SINGLE, [pAddJambDaylight] SINGLE,
    [pTopStop] SINGLE, [pBottomStop] SINGLE, [pLeftStop] SINGLE, [pRightStop] SINGLE,
    [pTopCaulkJoint] SINGLE, [pBottomCaulkJoint] SINGLE, [pLeftCaulkJoint] SINGLE, [pRightCaulkJoint] SINGLE,
    [bTrimVerticals] BIT, [bTrimWJambs] BIT, [bTrimByProfile] BIT, [bWJambsCutHead] BIT, [bWJambsCutSill] BIT, [bWJambsCutHdCan] BIT,
    [bWJambsCutSillCan] BIT, [bDJambsCutHdCan] BIT, [bDJambsCutSillCan] BIT, [bVerticalsCutHead] BIT, [bVerticalsCutSill] BIT,
    [bAllStops] BIT, [VerticalTrimAtSillReceptor] SINGLE, [pVerticalTrim] SINGLE, [pWJambTrim] SINGLE,
    [sHeadDetLbl] VARCHAR(5), [sHeadFilename] VARCHAR(255), [sSillDetLbl] VARCHAR(5), [sSillFilename] VARCHAR(255),
    [sHorz1DetLbl] VARCHAR(5), [sHorz1Filename] VARCHAR(255), [sHorz2DetLbl] VARCHAR(5), [sHorz2Filename] VARCHAR(255),
    [sVertDetLbl] VARCHAR(5), [sVertFilename] VARCHAR(255), [sLJambDetLbl] VARCHAR(5), [sLJambFilename] VARCHAR(255),
    [sRJambDetLbl] VARCHAR(5), [sRJambFilename] VARCHAR(255), [sSystemDetLbl] VARCHAR(5), [sSystemFilename] VARCHAR(255),
    [bFavorites] BIT, [sWebAddress] VARCHAR(255), [mNotes] LONGTEXT, [dEditDate] DATETIME
);

CREATE TABLE [FrameParts] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [FrameID] INTEGER, [PartID] INTEGER, [ComponentID] INTEGER, [iItemIndex] INTEGER,
    [iQuantity] SMALLINT, [pMoreLess] SINGLE, [Spacing] DOUBLE, [DistanceFromTheEnds] DOUBLE, [dEditDate] DATETIME
);

CREATE TABLE [DoorParts] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [DoorID] INTEGER, [PartID] INTEGER, [ComponentID] INTEGER, [iItemIndex] INTEGER,
    [iQuantity] SMALLINT, [pMoreLess] SINGLE, [Spacing] DOUBLE, [DistanceFromTheEnds] DOUBLE, [dEditDate] DATETIME
);

CREATE TABLE [DoorFrameParts] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [DoorFrameID] INTEGER, [PartID] INTEGER, [ComponentID] INTEGER, [iItemIndex] INTEGER,
    [iQuantity] SMALLINT, [pMoreLess] SINGLE, [Spacing] DOUBLE, [DistanceFromTheEnds] DOUBLE, [dEditDate] DATETIME
);

CREATE TABLE [Doors] (
    [DoorID] INTEGER PRIMARY KEY AUTOINCREMENT, [DefaultID] INTEGER, [ElevID] INTEGER, [JobID] INTEGER, [UserID] INTEGER, [iPanelNum] SMALLINT,
    [sDescription] VARCHAR(255), [sDoorStile] VARCHAR(50), [sHinged] VARCHAR(50), [sSwing] VARCHAR(50), [sPivotType] VARCHAR(50), [sClosure] VARCHAR(50),
    [pDoorWidth] SINGLE, [pDoorHeight] SINGLE, [pStileWidth] SINGLE, [pTopRailWidth] SINGLE, [pMidRailWidth] SINGLE, [pBottomRailWidth] SINGLE,
    [pMidRailCenterLine] SINGLE, [pBottomDrGap] SINGLE, [pGlassStopProfile] SINGLE, [pHeightDeduct] SINGLE, [pWidthDeduct] SINGLE,
    [pHorizAddtoDaylight] SINGLE, [pVertAddtoDaylight] SINGLE,
    [sStileDetLbl] VARCHAR(5), [sStileFilename] VARCHAR(255), [sTopRailDetLbl] VARCHAR(5), [sTopRailFilename] VARCHAR(255),
    [sMidRailDetLbl] VARCHAR(5), [sMidRailFilename] VARCHAR(255), [sBottomRailDetLbl] VARCHAR(5), [sBottomRailFilename] VARCHAR(255),
    [sPairCenterDetLbl] VARCHAR(5), [sPairCenterFilename] VARCHAR(255),
    [bFavorites] BIT, [sWebAddress] VARCHAR(255), [mNotes] LONGTEXT, [Data] LONGTEXT, [dEditDate] DATETIME
);

CREATE TABLE [DoorFrames] (
    [DoorFrameID] INTEGER PRIMARY KEY AUTOINCREMENT, [DefaultID] INTEGER, [ElevID] INTEGER, [JobID] INTEGER, [UserID] INTEGER, [iPanelNum] SMALLINT,
    [sDescription] VARCHAR(255), [sFrameStyle] VARCHAR(50), [sEntranceType] VARCHAR(50), [sHinged] VARCHAR(50), [sSwing] VARCHAR(50),
    [sPivotType] VARCHAR(50), [sClosure] VARCHAR(50), [bSubFrame] BIT, [pFrameWidth] SINGLE, [pFrameHeight] SINGLE, [pHeadProfile] SINGLE,
    [pProfile] SINGLE, [pHozGlAdd] SINGLE, [pTranGlAdd] SINGLE, [pTranStopProfile] SINGLE, [pVertStopProfile] SINGLE, [iWhereStop] SMALLINT,
    [bFillerForSidelitesOnly] BIT, [SideliteFillerHandling] INTEGER,
    [sDoorHeadDetLbl] VARCHAR(5), [sDoorHeadFilename] VARCHAR(255), [sDoorLeftJambDetLbl] VARCHAR(5), [sDoorLeftJambFilename] VARCHAR(255),
    [sDoorRightJambDetLbl] VARCHAR(5), [sDoorRightJambFilename] VARCHAR(255), [sDoorThresholdDetLbl] VARCHAR(5), [sDoorThresholdFilename] VARCHAR(255),
    [bFavorites] BIT, [sWebAddress] VARCHAR(255), [mNotes] LONGTEXT, [Data] LONGTEXT, [dEditDate] DATETIME
);

CREATE TABLE [Entrances] (
    [EntranceID] INTEGER PRIMARY KEY AUTOINCREMENT, [ElevID] INTEGER, [JobID] INTEGER, [DoorID] INTEGER, [DoorFrameID] INTEGER,
    [sDescription] VARCHAR(255), [bFavorites] BIT
);

CREATE TABLE [Parts] (
    [PartID] INTEGER PRIMARY KEY AUTOINCREMENT, [UserID] INTEGER, [Supplier] VARCHAR(100), [sPartNumber] VARCHAR(50), [sPartType] VARCHAR(50),
    [sDescription] VARCHAR(255), [sDetailName] VARCHAR(255), [sCatalogCode] VARCHAR(50), [sCatalogPage] VARCHAR(50), [sChargeType] VARCHAR(50),
    [pPrice0] CURRENCY, [pPrice1] CURRENCY, [pPrice2] CURRENCY, [pPrice3] CURRENCY, [pPrice4] CURRENCY,
    [pPrice5] CURRENCY, [pPrice6] CURRENCY, [pPrice7] CURRENCY, [pPrice8] CURRENCY, [pPrice9] CURRENCY,
    [pStockLength] SINGLE, [pWeight] SINGLE, [pDepth] SINGLE, [pProfile] SINGLE, [pMultiplier] SINGLE, [pPackageQty] SINGLE,
    [iHardwareCat] INTEGER, [NoCleanupCuts] BIT, [dEditDate] DATETIME
);

CREATE TABLE [JobParts] (
    [JobID] INTEGER, [PartID] INTEGER, [UserID] INTEGER, [Supplier] VARCHAR(100), [sPartNumber] VARCHAR(50), [sPartType] VARCHAR(50),
    [sDescription] VARCHAR(255), [sDetailName] VARCHAR(255), [sCatalogCode] VARCHAR(50), [sCatalogPage] VARCHAR(50), [sChargeType] VARCHAR(50),
    [pPrice0] CURRENCY, [pPrice1] CURRENCY, [pPrice2] CURRENCY, [pPrice3] CURRENCY, [pPrice4] CURRENCY,
    [pPrice5] CURRENCY, [pPrice6] CURRENCY, [pPrice7] CURRENCY, [pPrice8] CURRENCY, [pPrice9] CURRENCY,
    [pStockLength] SINGLE, [pWeight] SINGLE, [pDepth] SINGLE, [pProfile] SINGLE, [pMultiplier] SINGLE, [pPackageQty] SINGLE,
    [iHardwareCat] INTEGER, [NoCleanupCuts] BIT, [dEditDate] DATETIME
);

CREATE TABLE [MiscJobParts] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [ElevID] INTEGER, [PartID] INTEGER, [sPartNumber] VARCHAR(50), [sPartType] VARCHAR(50),
    [sComponentType] VARCHAR(50), [sDescription] VARCHAR(255), [iQuantity] INTEGER, [pLength] SINGLE, [pUnitPrice] CURRENCY, [pMultiplier] SINGLE,
    [pPackageQty] SINGLE, [iHardwareCat] INTEGER, [Supplier] VARCHAR(100), [FinishName] VARCHAR(25), [Finish] VARCHAR(25), [Note] VARCHAR(100),
    [sAddedBy] VARCHAR(50), [bSave] BIT
);

CREATE TABLE [PartType] ([PartTypeID] INTEGER PRIMARY KEY AUTOINCREMENT, [sPartType] VARCHAR(50));

CREATE TABLE [ComponentType] ([ComponentID] INTEGER PRIMARY KEY, [sType] VARCHAR(100), [sApplication] VARCHAR(50));

CREATE TABLE [Finish] (
    [FinishID] SMALLINT DEFAULT 0, [sFinish0] VARCHAR(25), [sFinish1] VARCHAR(25), [sFinish2] VARCHAR(25), [sFinish3] VARCHAR(25), [sFinish4] VARCHAR(25),
    [sFinish5] VARCHAR(25), [sFinish6] VARCHAR(25), [sFinish7] VARCHAR(25), [sFinish8] VARCHAR(25), [sFinish9] VARCHAR(25)
);

-- The ten finish slots live in the one row of Finish; an empty slot is free.
INSERT INTO [Finish] ([FinishID]) VALUES (0);

CREATE TABLE [Finishes] ([Name] VARCHAR(25) CONSTRAINT PK_Finish PRIMARY KEY, [Index] INTEGER NOT NULL DEFAULT 0, [PartSuffix] VARCHAR(8));

CREATE TABLE [Glass] (
    [GlassID] INTEGER PRIMARY KEY AUTOINCREMENT, [UserID] INTEGER, [sDescription] VARCHAR(255), [sGlassType] VARCHAR(50), [sTypeLabel] VARCHAR(10),
    [sSupplier] VARCHAR(100), [sColor] VARCHAR(25), [pThickness] SINGLE, [pPrice] CURRENCY, [pDiscountQty] SINGLE, [pMinBlockArea] SINGLE,
    [iLaborCode] SMALLINT, [bInsulated] BIT, [FillColor] VARCHAR(50), [HatchPattern] INTEGER, [bFavorites] BIT, [dEditDate] DATETIME
);

CREATE TABLE [JobGlass] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [ElevID] INTEGER, [GlassID] INTEGER, [iPanelNum] SMALLINT, [iRowNum] SMALLINT,
    [sLabel] VARCHAR(50), [sPartType] VARCHAR(50), [sDescription] VARCHAR(255), [sGlassType] VARCHAR(50), [sTypeLabel] VARCHAR(10),
    [sSupplier] VARCHAR(100), [sUserFilter] VARCHAR(100), [pLeftX] DOUBLE, [pTopLeftY] DOUBLE, [pLengthX] SINGLE, [pLengthY] DOUBLE,
    [pAngle] DOUBLE, [pFaceHt] DOUBLE, [pThickness] SINGLE, [pPrice] CURRENCY, [pDiscountQty] SINGLE, [pMinBlockArea] SINGLE,
    [iBlockWidth] INTEGER, [iBlockHeight] INTEGER, [iAddedQty] INTEGER, [iElevQty] SMALLINT, [iLaborCode] SMALLINT, [bInsulated] BIT,
    [FillColor] VARCHAR(50), [HatchPattern] INTEGER, [bSave] BIT, [dEditDate] DATETIME, [dEditTime] DATETIME
);

CREATE TABLE [elevOptimizerCuts] (
    [ElevOptID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [ElevID] INTEGER, [PartID] INTEGER, [iRecNum] INTEGER, [iPanelNum] INTEGER,
    [iQuantity] INTEGER, [iStockNum] INTEGER, [iStocksReqd] INTEGER, [iFinishCol] SMALLINT, [sLabel] VARCHAR(50), [sPartnumber] VARCHAR(50),
    [sPartType] VARCHAR(50), [sDescription] VARCHAR(255), [sElevname] VARCHAR(255), [sJobname] VARCHAR(255), [sStatus] VARCHAR(50),
    [sAddedBy] VARCHAR(50), [sFinish] VARCHAR(25), [sCutLength] VARCHAR(50), [sFracCutLength] VARCHAR(50), [pCutLength] DOUBLE,
    [pStockLength] DOUBLE, [pCost] DOUBLE, [pCalCost] DOUBLE, [pWeight] DOUBLE, [pCalWeight] DOUBLE, [pMultiplier] DOUBLE,
    [ElevationCode] VARCHAR(6), [ElevationSortIndex] INTEGER, [bSave] BIT, [dEditDate] DATETIME, [dEditTime] DATETIME
);

CREATE TABLE [elevOptimizerStocks] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [PartID] INTEGER, [pStockLength] DOUBLE, [iFinishCol] SMALLINT,
    [sAddedBy] VARCHAR(50), [bSave] BIT, [dEditDate] DATETIME, [dEditTime] DATETIME
);

CREATE TABLE [elevOptimizerLabels] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ElevOptID] INTEGER, [sLabel] VARCHAR(50), [iStockNum] INTEGER, [JobID] INTEGER);

CREATE TABLE [JobMainLabor] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [ElevID] INTEGER, [UserID] INTEGER, [sFrameType] VARCHAR(50),
    [cFabRate] CURRENCY, [cInstallRate] CURRENCY, [cGlazingRate] CURRENCY, [cMiscRate] CURRENCY,
    [iCutQty] SMALLINT, [pTimePerCut] SINGLE, [iJointQty] SMALLINT, [pFabTimePerJoint] SINGLE, [pFabTimePerElev] SINGLE, [pFabTimePerPanel] SINGLE,
    [pInstallPerJoint] SINGLE, [pInstallPerElev] SINGLE, [pInstallPerPanel] SINGLE, [pFacePressPlateTime] SINGLE, [iRowCount] SMALLINT,
    [iSwTDoorQty] SMALLINT, [iSnTDoorQty] SMALLINT, [pSingleDrnTFab] SINGLE, [pSingleDrnTInstall] SINGLE, [pSingleDrwTFab] SINGLE, [pSingleDrwTInstall] SINGLE,
    [iPwTDoorQty] SMALLINT, [iPnTDoorQty] SMALLINT, [pPairDrnTFab] SINGLE, [pPairDrnTInstall] SINGLE, [pPairDrwTFab] SINGLE, [pPairDrwTInstall] SINGLE,
    [pDoorAdjust] SINGLE, [pDrHrdwrFab] SINGLE, [pDrHrdwrInstall] SINGLE, [pAddedVinylInstall] SINGLE, [pGlassCutting] SINGLE,
    [pPerimeterCaulk] SINGLE, [pAddedCaulking] SINGLE, [pStructuralSealant] SINGLE, [pMiscClipsPutty] SINGLE, [pBreakMetalInstall] SINGLE,
    [pMiscElevLabor] SINGLE, [dEditDate] DATETIME
);

CREATE TABLE [JobLabor] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [UserID] INTEGER, [sItemName] VARCHAR(255), [pHours] SINGLE, [cRate] CURRENCY, [dEditDate] DATETIME
);

CREATE TABLE [JobGlazingLabor] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [JobID] INTEGER, [ElevID] INTEGER, [iLaborCode] SMALLINT, [pMinutes] SINGLE);

CREATE TABLE [SelPanels] (
    [JobID] INTEGER, [ElevID] INTEGER, [PartID] INTEGER, [iPanNo] SMALLINT, [sComType] VARCHAR(50), [iComIndex] INTEGER, [iQty] INTEGER, [pPlusMinus] SINGLE
);

CREATE TABLE [CoverPage] (
    [JobID] INTEGER, [bIs11x17] BIT, [sProjectNameHeader1] VARCHAR(50), [sProjectNameHeader2] VARCHAR(50), [mProjectAddrHeader] LONGTEXT,
    [mGlassShopHeader] LONGTEXT, [sDrawnBy] VARCHAR(50), [sGlazingContractor] VARCHAR(50), [mProject] LONGTEXT, [dDate] DATETIME,
    [dRevisionDate] DATETIME, [sProjectNumber] VARCHAR(50), [sGeneralContractor] VARCHAR(50), [sArchitect] VARCHAR(50), [sNumberOfSheets] VARCHAR(4),
    [sFrameScheduleHeader] VARCHAR(50), [mFrameSchedule] LONGTEXT, [sGlassScheduleHeader] VARCHAR(50), [mGlassSchedule] LONGTEXT,
    [sLegendsHeader] VARCHAR(50), [mLegends] LONGTEXT, [sGeneralNotesHeader] VARCHAR(50), [mGeneralNotes] LONGTEXT,
    [sContractNotesHeader] VARCHAR(50), [mContractNotes] LONGTEXT, [sMiscNotesHeader] VARCHAR(50), [mMiscNotes] LONGTEXT,
    [sIndexHeader] VARCHAR(50), [mIndex] LONGTEXT, [sDoorHardwareHeader] VARCHAR(50), [mDoorHardware] LONGTEXT
);

INSERT INTO [VendorInfo] ([VendorID], [sVendorName], [sAppVersion], [iAppVersion], [UseStockLengthSuffix]) VALUES (1, '', '15.0.0.0', 0, 0);
INSERT INTO [Settings] ([Data]) VALUES ('{}');
