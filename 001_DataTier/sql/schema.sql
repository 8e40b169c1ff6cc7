-- The database CDataTier works on: its tables and stored procedures in the schema db_owner.
-- Plain T-SQL; the SQL Server stand-in in stubs/ runs the same script.

CREATE TABLE [db_owner].[PF12Plus_Languages] (
    [indx] int IDENTITY(1,1) PRIMARY KEY,
    [localeNo] int NOT NULL,
    [Bezeichnung] nvarchar(50) NOT NULL
);
CREATE TABLE [db_owner].[PF12Plus_Units] (
    [UnitIndx] int PRIMARY KEY,
    [Unit] nvarchar(50) NOT NULL
);
CREATE TABLE [db_owner].[PF12Plus_TestData] (
    [Indx] int IDENTITY(1,1) PRIMARY KEY,
    [TestNo] int NOT NULL,
    [Parent] int NOT NULL,
    [Type] int NOT NULL,
    [Target] int NOT NULL,
    [ChangeUser] nvarchar(255) NULL,
    [ChangeDate] datetime NULL,
    [AuditUser] nvarchar(255) NULL,
    [AuditDate] datetime NULL
);
CREATE TABLE [db_owner].[PF12Plus_TestNames] (
    [indx] int IDENTITY(1,1) PRIMARY KEY,
    [TestNo] int NOT NULL,
    [localeNo] int NOT NULL,
    [TestName] nvarchar(255) NOT NULL
);
CREATE TABLE [db_owner].[PF12Plus_Methoden] (
    [indx] int IDENTITY(1,1) PRIMARY KEY,
    [Testnummer] int NOT NULL,
    [Methode] int NOT NULL,
    [Revision] int NOT NULL,
    [ZitierformLocale] int NOT NULL,
    [Zitierform] nvarchar(50) NOT NULL,
    [NeedZero] bit NOT NULL,
    [Reaktionszeit] int NOT NULL,
    [OffsetIndx] int NOT NULL,
    [noOneTimeZero] bit NOT NULL,
    [Filter] int NOT NULL,
    [minVal] float NOT NULL,
    [maxVal] float NOT NULL,
    [E0] float NOT NULL,
    [X4] float NOT NULL,
    [X3] float NOT NULL,
    [X2] float NOT NULL,
    [X1] float NOT NULL,
    [X0] float NOT NULL,
    [XLn] float NOT NULL,
    [UnitIndx] int NOT NULL,
    [use20_80] bit NOT NULL,
    [Stellen] int NOT NULL,
    [AllowKorrectionValue] int NOT NULL,
    [TestWl] int NOT NULL,
    [ChangeUser] nvarchar(255) NULL,
    [ChangeDate] datetime NULL
);
CREATE TABLE [db_owner].[PF12Plus_TestAuditors] (
    [Name] nvarchar(255) NOT NULL PRIMARY KEY
);
CREATE TABLE [db_owner].[PF12Plus_TestEditors] (
    [Name] nvarchar(255) NOT NULL PRIMARY KEY
);
CREATE TABLE [db_owner].[PF12Plus_ValidatedTestsets] (
    [Version] int PRIMARY KEY,
    [BinData] varbinary(max) NOT NULL,
    [XmlData] nvarchar(max) NOT NULL,
    [Validator] nvarchar(255) NOT NULL,
    [ValidationDate] datetime NOT NULL
);
CREATE TABLE [db_owner].[PF12_Messages] (
    [indx] int IDENTITY(1,1) PRIMARY KEY,
    [UserName] nvarchar(255) NOT NULL,
    [HostName] nvarchar(255) NOT NULL,
    [AppName] nvarchar(255) NOT NULL,
    [Message] nvarchar(max) NOT NULL,
    [EntryDate] datetime NOT NULL
);
CREATE TABLE [db_owner].[PF12Plus_FixedTexts] (
    [indx] int IDENTITY(1,1) PRIMARY KEY,
    [TextNo] int NOT NULL,
    [localeNo] int NOT NULL,
    [Text] nvarchar(255) NOT NULL
);
GO

CREATE PROCEDURE [db_owner].[PF12_Messages_Add]
    @UserName nvarchar(255), @HostName nvarchar(255), @AppName nvarchar(255), @Message nvarchar(max)
AS
INSERT INTO [db_owner].[PF12_Messages] ([UserName], [HostName], [AppName], [Message], [EntryDate])
VALUES (@UserName, @HostName, @AppName, @Message, CURRENT_TIMESTAMP);
GO

-- Updates the test with @indx; a test not stored yet is inserted.
CREATE PROCEDURE [db_owner].[PF12TestUpdate]
    @indx int, @TestNo int, @Parent int, @Type int, @Target int, @ChangeDate datetime, @ChangeUser nvarchar(255)
AS
UPDATE [db_owner].[PF12Plus_TestData]
SET [TestNo] = @TestNo, [Parent] = @Parent, [Type] = @Type, [Target] = @Target,
    [ChangeDate] = @ChangeDate, [ChangeUser] = @ChangeUser
WHERE [Indx] = @indx;
INSERT INTO [db_owner].[PF12Plus_TestData] ([TestNo], [Parent], [Type], [Target], [ChangeDate], [ChangeUser])
SELECT @TestNo, @Parent, @Type, @Target, @ChangeDate, @ChangeUser
WHERE NOT EXISTS (SELECT 1 FROM [db_owner].[PF12Plus_TestData] WHERE [Indx] = @indx);
GO

CREATE PROCEDURE [db_owner].[PF12TestAudit]
    @TestNo int, @AuditDate datetime, @AuditUser nvarchar(255)
AS
UPDATE [db_owner].[PF12Plus_TestData]
SET [AuditDate] = @AuditDate, [AuditUser] = @AuditUser
WHERE [TestNo] = @TestNo;
GO

CREATE PROCEDURE [db_owner].[PF12TestNameAdd]
    @localeNo int, @TestNo int, @TestName nvarchar(255)
AS
INSERT INTO [db_owner].[PF12Plus_TestNames] ([TestNo], [localeNo], [TestName])
VALUES (@TestNo, @localeNo, @TestName);
SELECT CAST(SCOPE_IDENTITY() AS int);
GO

CREATE PROCEDURE [db_owner].[PF12TestNameUpdate]
    @indx int, @TestName nvarchar(255)
AS
UPDATE [db_owner].[PF12Plus_TestNames] SET [TestName] = @TestName WHERE [indx] = @indx;
GO

CREATE PROCEDURE [db_owner].[PF12MethodAdd]
    @Testnummer int, @Methode int, @Revision int, @ZitierformLocale int, @Zitierform nchar(50),
    @NeedZero bit, @Reaktionszeit int, @OffsetIndx int, @noOneTimeZero bit, @Filter int,
    @minVal float, @maxVal float, @E0 float, @X4 float, @X3 float, @X2 float, @X1 float, @X0 float,
    @Xln float, @UnitIndx int, @use20_80 bit, @Stellen int, @AllowKorrectionValue int, @TestWl int,
    @ChangeUser nvarchar(255), @ChangeDate datetime
AS
INSERT INTO [db_owner].[PF12Plus_Methoden] ([Testnummer], [Methode], [Revision], [ZitierformLocale],
    [Zitierform], [NeedZero], [Reaktionszeit], [OffsetIndx], [noOneTimeZero], [Filter], [minVal],
    [maxVal], [E0], [X4], [X3], [X2], [X1], [X0], [XLn], [UnitIndx], [use20_80], [Stellen],
    [AllowKorrectionValue], [TestWl], [ChangeUser], [ChangeDate])
VALUES (@Testnummer, @Methode, @Revision, @ZitierformLocale, @Zitierform, @NeedZero, @Reaktionszeit,
    @OffsetIndx, @noOneTimeZero, @Filter, @minVal, @maxVal, @E0, @X4, @X3, @X2, @X1, @X0, @Xln,
    @UnitIndx, @use20_80, @Stellen, @AllowKorrectionValue, @TestWl, @ChangeUser, @ChangeDate);
SELECT CAST(SCOPE_IDENTITY() AS int);
GO

-- Updates the method with @Testnummer and @Methode.
CREATE PROCEDURE [db_owner].[PF12MethodUpdate]
    @Testnummer int, @Methode int, @Revision int, @ZitierformLocale int, @Zitierform nchar(50),
    @NeedZero bit, @Reaktionszeit int, @OffsetIndx int, @noOneTimeZero bit, @Filter int,
    @minVal float, @maxVal float, @E0 float, @X4 float, @X3 float, @X2 float, @X1 float, @X0 float,
    @Xln float, @UnitIndx int, @use20_80 bit, @Stellen int, @AllowKorrectionValue int, @TestWl int,
    @ChangeUser nvarchar(255), @ChangeDate datetime
AS
UPDATE [db_owner].[PF12Plus_Methoden]
SET [Revision] = @Revision, [ZitierformLocale] = @ZitierformLocale, [Zitierform] = @Zitierform,
    [NeedZero] = @NeedZero, [Reaktionszeit] = @Reaktionszeit, [OffsetIndx] = @OffsetIndx,
    [noOneTimeZero] = @noOneTimeZero, [Filter] = @Filter, [minVal] = @minVal, [maxVal] = @maxVal,
    [E0] = @E0, [X4] = @X4, [X3] = @X3, [X2] = @X2, [X1] = @X1, [X0] = @X0, [XLn] = @Xln,
    [UnitIndx] = @UnitIndx, [use20_80] = @use20_80, [Stellen] = @Stellen,
    [AllowKorrectionValue] = @AllowKorrectionValue, [TestWl] = @TestWl,
    [ChangeUser] = @ChangeUser, [ChangeDate] = @ChangeDate
WHERE [Testnummer] = @Testnummer AND [Methode] = @Methode;
GO

-- 1 when no test lacks an audit or was changed after it.
CREATE PROCEDURE [db_owner].[PF12Plus_VersionPossible]
AS
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM [db_owner].[PF12Plus_TestData]
    WHERE [AuditDate] IS NULL OR [ChangeDate] > [AuditDate]) THEN 0 ELSE 1 END AS bit);
GO

-- Stores the next version, the current highest plus 1.
CREATE PROCEDURE [db_owner].[PF12Plus_InsertVersion]
    @BinData varbinary(max), @XmlData nvarchar(max), @Validator nvarchar(255)
AS
INSERT INTO [db_owner].[PF12Plus_ValidatedTestsets] ([Version], [BinData], [XmlData], [Validator], [ValidationDate])
SELECT COALESCE(MAX([Version]), 0) + 1, @BinData, @XmlData, @Validator, CURRENT_TIMESTAMP
FROM [db_owner].[PF12Plus_ValidatedTestsets];
GO
