-- Portal database (appSettings DBConnectionString2, catalog bwp_portal), in T-SQL.
-- Served here by the SQL Server stand-in (stubs/SqlServerStandIn), which runs this script into a
-- fresh SQLite database at every start; on a real SQL Server it runs as it is (sqlcmd -i).
-- The tables are those that the statements and stored procedures of
-- src/Support/dal/ssMSSQLDataAccess.cs read and write. Column names and types follow what the C#
-- reads: (int) needs int, (double) needs float, (DateTime) needs datetime, (bool) needs bit,
-- (byte[]) needs varbinary. Identity keys start at 1 (line id 0 would break GetMyMapByID).
-- Stored procedures go in further scripts next to this one, db/bwp_portal.<part>.sql, which the
-- stand-in runs after this file in name order (run them the same way on a real SQL Server).

-- POIs and their pictures ------------------------------------------------------------------------

CREATE TABLE [fullDescription] (
    [ID]                 int IDENTITY(1,1) PRIMARY KEY,
    [id_poi]             uniqueidentifier NOT NULL UNIQUE,   -- the POI's GUID on the map
    [X]                  float NULL,                         -- longitude, degrees
    [Y]                  float NULL,                         -- latitude, degrees
    [Name]               nvarchar(250) NULL,
    [Postal]             nvarchar(50) NULL,
    [Countrydistrict]    nvarchar(250) NULL,
    [Settlementdistrict] nvarchar(250) NULL,
    [Settlement]         nvarchar(250) NULL,
    [Street]             nvarchar(250) NULL,
    [House]              nvarchar(50) NULL,
    [Phone]              nvarchar(250) NULL,
    [Email]              nvarchar(250) NULL
);
GO

CREATE TABLE [PoiPicture] (
    [ID]      int IDENTITY(1,1) PRIMARY KEY,
    [PoiID]   int NOT NULL REFERENCES [fullDescription] ([ID]),
    [Picture] varbinary(max) NOT NULL,
    [Icon]    varbinary(max) NOT NULL     -- the thumbnail GetPOIThumbnailBytes returns (never NULL)
);
GO

CREATE TABLE [LogPOIView] (
    [ID]        int IDENTITY(1,1) PRIMARY KEY,
    [id_geopoi] uniqueidentifier NULL,
    [ip]        varchar(50) NULL,
    [date]      datetime NULL
);
GO

-- Problem reports, feedback, suggested POIs -------------------------------------------------------

CREATE TABLE [ReportIPs] (            -- one row per report or feedback; GetReportIPCount counts them
    [ID] int IDENTITY(1,1) PRIMARY KEY,
    [ip] varchar(50) NOT NULL
);
GO

CREATE TABLE [Reports] (
    [id]      int IDENTITY(1,1) PRIMARY KEY,
    [ip]      varchar(50) NULL,
    [x]       float NULL,
    [y]       float NULL,
    [message] ntext NULL,
    [date]    datetime NULL
);
GO

CREATE TABLE [Feedbacks] (
    [ID]        int IDENTITY(1,1) PRIMARY KEY,
    [UserID]    int NULL,
    [IP]        varchar(50) NULL,
    [Name]      nvarchar(250) NULL,
    [Email]     varchar(250) NULL,
    [Msg]       ntext NULL,
    [Date]      datetime NULL,
    [Answer_to] varchar(250) NULL
);
GO

CREATE TABLE [TempFirm] (             -- POIs suggested by visitors (New_ADDed = 1)
    [ID]              int IDENTITY(1,1) PRIMARY KEY,
    [X]               float NULL,
    [Y]               float NULL,
    [FirmName]        nvarchar(250) NULL,
    [KratkoeOpisanie] nvarchar(4000) NULL,
    [Street_az]       nvarchar(250) NULL,
    [KontaktnoeLico]  nvarchar(1000) NULL,
    [New_ADDed]       bit NOT NULL DEFAULT 0
);
GO

-- My maps -------------------------------------------------------------------------------------------

CREATE TABLE [MyMaps] (
    [id]           int IDENTITY(1,1) PRIMARY KEY,
    [userId]       int NOT NULL,
    [userEmail]    varchar(50) NULL,
    [name]         nvarchar(250) NULL,
    [description]  ntext NULL,
    [access]       tinyint NOT NULL DEFAULT 0,     -- 0 private, 1 shared (by accessKey), 2 public
    [accessKey]    char(8) NULL,
    [lastModified] datetime NULL
);
GO

CREATE TABLE [MyMapPoints] (
    [id]           int IDENTITY(1,1) PRIMARY KEY,
    [mapId]        int NOT NULL REFERENCES [MyMaps] ([id]),
    [x]            float NOT NULL,
    [y]            float NOT NULL,
    [name]         nvarchar(250) NULL,
    [description]  ntext NULL,
    [icon]         int NOT NULL DEFAULT 0,
    [userEmail]    varchar(50) NULL,
    [lastModified] datetime NULL
);
GO

CREATE TABLE [MyMapLines] (
    [id]           int IDENTITY(1,1) PRIMARY KEY,
    [mapId]        int NOT NULL REFERENCES [MyMaps] ([id]),
    [name]         nvarchar(50) NULL,
    [description]  nvarchar(250) NULL,
    [userEmail]    varchar(50) NULL,
    [lastModified] datetime NULL
);
GO

CREATE TABLE [MyMapLineNodes] (
    [lineId] int NOT NULL REFERENCES [MyMapLines] ([id]),
    [seq]    int NOT NULL,                 -- drawing order within the line
    [x]      int NOT NULL,
    [y]      int NOT NULL,
    PRIMARY KEY ([lineId], [seq])
);
GO

-- News and keyword cloud ----------------------------------------------------------------------------

CREATE TABLE [News] (
    [ID]           int IDENTITY(1,1) PRIMARY KEY,
    [langId]       int NOT NULL,
    [newsTitle]    nvarchar(500) NULL,
    [Publish_Date] datetime NULL
);
GO

CREATE TABLE [KeywordClouds] (
    [langId] int NOT NULL PRIMARY KEY,
    [html]   ntext NULL
);
GO

-- Advertising (ads_type: 1 search-up, 2 left-panel banner, 3 keyword cloud, 4 catalog description,
-- 5 catalog flag, 6 catalog type, 7 left-panel text link) --------------------------------------------

CREATE TABLE [Ads] (
    [id]              int IDENTITY(1,1) PRIMARY KEY,
    [poi_id]          uniqueidentifier NULL,
    [client_name]     nvarchar(50) NULL,
    [client_contacts] nvarchar(1000) NULL,
    [note]            ntext NULL
);
GO

CREATE TABLE [AdsTypes] (
    [ads_id]   int NOT NULL REFERENCES [Ads] ([id]),
    [ads_type] int NOT NULL,
    PRIMARY KEY ([ads_id], [ads_type])
);
GO

CREATE TABLE [AdsFiles] (
    [ads_id]       int NOT NULL REFERENCES [Ads] ([id]),
    [ads_type]     int NOT NULL,
    [file_content] varbinary(max) NOT NULL,
    [file_type]    varchar(100) NULL,       -- sent as the HTTP Content-Type
    PRIMARY KEY ([ads_id], [ads_type])
);
GO

CREATE TABLE [AdsCatalogTypes] (
    [ads_id]       int NOT NULL REFERENCES [Ads] ([id]),
    [catalog_id]   nvarchar(50) NOT NULL,
    [catalog_name] nvarchar(250) NULL,     -- Advertisement reads it as the include-subtree flag
    PRIMARY KEY ([ads_id], [catalog_id])
);
GO

CREATE TABLE [AdsTextLinks] (
    [ads_id]          int NOT NULL PRIMARY KEY REFERENCES [Ads] ([id]),
    [link_href]       nvarchar(1000) NULL,
    [link_text]       nvarchar(250) NULL,
    [extra_text]      nvarchar(1000) NULL,
    [catalog_tab]     bit NOT NULL DEFAULT 0,
    [main_tab]        bit NOT NULL DEFAULT 0,
    [mymaps_tab]      bit NOT NULL DEFAULT 0,
    [routes_tab]      bit NOT NULL DEFAULT 0,
    [selectedobj_tab] bit NOT NULL DEFAULT 0,
    [bus_tab]         bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE [AdsBanners] (
    [ads_id]          int NOT NULL PRIMARY KEY REFERENCES [Ads] ([id]),
    [banner_link]     varchar(1500) NULL,
    [height]          int NULL,
    [width]           int NULL,
    [catalog_tab]     bit NOT NULL DEFAULT 0,
    [main_tab]        bit NOT NULL DEFAULT 0,
    [mymaps_tab]      bit NOT NULL DEFAULT 0,
    [routes_tab]      bit NOT NULL DEFAULT 0,
    [selectedobj_tab] bit NOT NULL DEFAULT 0,
    [bus_tab]         bit NOT NULL DEFAULT 0
);
GO

-- Sample rows ---------------------------------------------------------------------------------------

-- The sample POI of the sample map, with one picture (32x24 PNG) and its thumbnail (16x12 JPEG),
-- which RequestHandlerPictures serves for ?poiid=a1b2c3d4-0000-4000-8000-000000000001.
INSERT INTO [fullDescription] ([id_poi], [X], [Y], [Name], [Postal], [Countrydistrict], [Settlementdistrict], [Settlement], [Street], [House], [Phone], [Email])
VALUES ('a1b2c3d4-0000-4000-8000-000000000001', 49.8375, 40.3705, N'Nümunə obyekt', N'AZ1000', N'Azərbaycan', N'Səbail', N'Bakı', N'Nizami küçəsi', N'1', N'+994 12 000 00 00', N'info@example.az');

INSERT INTO [PoiPicture] ([PoiID], [Picture], [Icon])
SELECT [ID],
       0x89504E470D0A1A0A0000000D4948445200000020000000180802000000143168630000000467414D410000B18F0BFC6105000000017352474200AECE1CE9000000206348524D00007A26000080840000FA00000080E8000075300000EA6000003A98000017709CBA513C0000008349444154488963D4885AC0404BC04453D38785052C44AABBBE341E4D44337A21311A19094632A6D12459432088F09B4E8C027C1610D44C8C3262E380818181611923821DF59F484D387D40A4F3092A1EFAF960D402F22D20B22420A898947C4074DA4706F88288484FE05746200E08DA415001E1D2140268585C530886713EA01600002EDE2314A2E46E1C0000000049454E44AE426082,
       0xFFD8FFE000104A46494600010100000100010000FFDB004300140E0F120F0D14121012171514181E32211E1C1C1E3D2C2E243249404C4B47404645505A736250556D5645466488656D777B8182814E608D978C7D96737E817CFFDB0043011517171E1A1E3B21213B7C5346537C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7C7CFFC0001108000C001003012200021101031101FFC4001F0000010501010101010100000000000000000102030405060708090A0BFFC400B5100002010303020403050504040000017D01020300041105122131410613516107227114328191A1082342B1C11552D1F02433627282090A161718191A25262728292A3435363738393A434445464748494A535455565758595A636465666768696A737475767778797A838485868788898A92939495969798999AA2A3A4A5A6A7A8A9AAB2B3B4B5B6B7B8B9BAC2C3C4C5C6C7C8C9CAD2D3D4D5D6D7D8D9DAE1E2E3E4E5E6E7E8E9EAF1F2F3F4F5F6F7F8F9FAFFC4001F0100030101010101010101010000000000000102030405060708090A0BFFC400B51100020102040403040705040400010277000102031104052131061241510761711322328108144291A1B1C109233352F0156272D10A162434E125F11718191A262728292A35363738393A434445464748494A535455565758595A636465666768696A737475767778797A82838485868788898A92939495969798999AA2A3A4A5A6A7A8A9AAB2B3B4B5B6B7B8B9BAC2C3C4C5C6C7C8C9CAD2D3D4D5D6D7D8D9DAE2E3E4E5E6E7E8E9EAF2F3F4F5F6F7F8F9FAFFDA000C03010002110311003F007689630DD9B892E01658573B01C6EEBFE146B7630DA1B792DC1559973B09CEDE9FE3546DAEA6B493CCB790A363191DE8B9BA9AEE4F32E242ED8C64F6AECE5973F35F4EC735E3CB6B6A7FFFD9
FROM [fullDescription] WHERE [id_poi] = 'a1b2c3d4-0000-4000-8000-000000000001';
GO
