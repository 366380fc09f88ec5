-- Map database (appSettings DBConnectionString_map, catalog bwp_map), in T-SQL.
-- Served here by the SQL Server stand-in (stubs/SqlServerStandIn), which runs this script into a
-- fresh SQLite database at every start; on a real SQL Server it runs as it is (sqlcmd -i).
-- Statements of src/Support/dal/ssMSSQLDataAccess.cs that use these tables:
--   cmdBuildingIcons (GetAllBuildings, at start-up): IconLocations joined to IconCollection;
--   cmdGetPictureBytes (GetPictureBytes, no caller): Pictures.
-- X and Y are Azerbaijan Transverse Mercator metres times 1024 (GetAllBuildings divides by 1024 and
-- passes the point to TransverseMercator.GlobilizePoint). SMin..SMax is the scale range; the code
-- asks for scale 1024. Unqualified X, Y, SMin, SMax exist only in IconLocations, and SizeX, SizeY,
-- Body only in IconCollection, because the statement names them without a table.

CREATE TABLE [IconCollection] (
    [ID]    int IDENTITY(1,1) PRIMARY KEY,
    [SizeX] int NOT NULL,
    [SizeY] int NOT NULL,
    [Body]  varbinary(max) NOT NULL          -- PNG; an empty value (0x) means no image, never NULL
);
GO

CREATE TABLE [IconLocations] (
    [ID]     int IDENTITY(1,1) PRIMARY KEY,
    [X]      int NOT NULL,
    [Y]      int NOT NULL,
    [SMin]   int NOT NULL,
    [SMax]   int NOT NULL,
    [IconID] int NOT NULL REFERENCES [IconCollection] ([ID])
);
GO

CREATE TABLE [Pictures] (
    [PID]   uniqueidentifier NOT NULL,
    [PType] varchar(50) NOT NULL,
    [Body]  varbinary(max) NOT NULL,
    PRIMARY KEY ([PID], [PType])
);
GO

-- Sample building: a 24x20 roof image in central Baku at 49.8370 E, 40.3700 N
-- (TM easting 698413.72 m, northing 471446.70 m; times 1024 and rounded).
INSERT INTO [IconCollection] ([SizeX], [SizeY], [Body])
VALUES (24, 20, 0x89504E470D0A1A0A0000000D494844520000001800000014080600000097B5FD830000000467414D410000B18F0BFC6105000000017352474200AECE1CE9000000206348524D00007A26000080840000FA00000080E8000075300000EA6000003A98000017709CBA513C0000005A49444154388D636018EA8011C6A848F0F84F4D833B16EC6064606060604116F4F172A18AE15BB6ED81B399A862221E306AC108B0009E4CE5E464182E5DB9411543E5E464302D78F4E8C9683E18B5803C80529A22C7FE288001003E541224167FB1D30000000049454E44AE426082);

INSERT INTO [IconLocations] ([X], [Y], [SMin], [SMax], [IconID])
SELECT 715175654, 482761420, 0, 4096, [ID] FROM [IconCollection] WHERE [SizeX] = 24 AND [SizeY] = 20;
GO
