-- Schema of the hardware database (Hardware2.mdb): hardware parts, their suppliers and finishes. Rebuilt
-- from the SQL of the hardware services and migrations; see Vendor.sql for the types.

CREATE TABLE [Parts] (
    [PartID] INTEGER PRIMARY KEY AUTOINCREMENT, [UserID] INTEGER, [SupplierID] INTEGER, [sPartNumber] VARCHAR(50), [sPartType] VARCHAR(50),
    [sDescription] VARCHAR(255), [sDetailName] VARCHAR(255), [sCatalogCode] VARCHAR(50), [sCatalogPage] VARCHAR(50), [sChargeType] VARCHAR(50),
    [pPrice0] CURRENCY, [pPrice1] CURRENCY, [pPrice2] CURRENCY, [pPrice3] CURRENCY, [pPrice4] CURRENCY,
    [pPrice5] CURRENCY, [pPrice6] CURRENCY, [pPrice7] CURRENCY, [pPrice8] CURRENCY, [pPrice9] CURRENCY,
    [pStockLength] SINGLE, [pWeight] SINGLE, [pDepth] SINGLE, [pProfile] SINGLE, [pMultiplier] SINGLE, [pPackageQty] SINGLE,
    [iHardwareCat] INTEGER, [dEditDate] DATETIME
);

CREATE TABLE [Suppliers] (
    [SupplierID] INTEGER PRIMARY KEY AUTOINCREMENT, [sSupplier] VARCHAR(100), [sContact] VARCHAR(255), [sAddress1] VARCHAR(255),
    [sAddress2] VARCHAR(255), [sAddress3] VARCHAR(255), [sPhone] VARCHAR(50), [sFax] VARCHAR(50), [sEmail] VARCHAR(255)
);

CREATE TABLE [Finish] (
    [FinishID] SMALLINT DEFAULT 0, [sFinish0] VARCHAR(25), [sFinish1] VARCHAR(25), [sFinish2] VARCHAR(25), [sFinish3] VARCHAR(25), [sFinish4] VARCHAR(25),
    [sFinish5] VARCHAR(25), [sFinish6] VARCHAR(25), [sFinish7] VARCHAR(25), [sFinish8] VARCHAR(25), [sFinish9] VARCHAR(25)
);

-- The ten finish slots live in the one row of Finish; an empty slot is free.
INSERT INTO [Finish] ([FinishID]) VALUES (0);

CREATE TABLE [Finishes] ([Name] VARCHAR(25) CONSTRAINT PK_Finish PRIMARY KEY, [Index] INTEGER NOT NULL DEFAULT 0);

CREATE TABLE [MigrationHistory] ([Id] VARCHAR(36) CONSTRAINT PrimaryKey PRIMARY KEY, [DateCompleted] DATETIME NOT NULL);
