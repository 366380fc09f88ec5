-- Portal database (catalog bwp_portal): the stored procedures of the news, the keyword cloud and
-- advertising, in T-SQL. Run after db/bwp_portal.sql, which creates the tables News, KeywordClouds,
-- Ads, AdsTypes, AdsFiles, AdsCatalogTypes, AdsTextLinks and AdsBanners. Called by
-- src/Support/dal/ssMSSQLDataAccess.cs (CommandType.StoredProcedure, the parameters in the order and
-- with the names the C# adds them) for dorsafen.sup.CNews, CKeywordCloud, dorsafen.services.Advertisement
-- and RequestHandlerPictures (?cm=ads).
-- Rules the C# relies on:
--   * no SET NOCOUNT ON: the callers test the summed row counts of INSERT/UPDATE/DELETE (rv > 0);
--   * ads_type is 1..7 as ssDataAccess.ADS_TYPES numbers them; an ad shows in a list only while its
--     type is switched on in AdsTypes;
--   * the six tab bits are, in order, catalog, main, my maps, routes, selected objects, bus.

-- News and keyword cloud ----------------------------------------------------------------------------

-- The news of one language, newest first.
CREATE PROCEDURE [getNewsForMapPanel]
    @langId int
AS
BEGIN
    SELECT [ID], [newsTitle], [Publish_Date] FROM [News] WHERE [langId] = @langId ORDER BY [Publish_Date] DESC, [ID] DESC;
END
GO

CREATE PROCEDURE [getKeywordCloud]
    @langId int
AS
BEGIN
    SELECT [html] FROM [KeywordClouds] WHERE [langId] = @langId;
END
GO

-- Replaces the language's cloud, or stores a new one.
CREATE PROCEDURE [updateKeywordCloud]
    @langId int,
    @html   ntext = NULL
AS
BEGIN
    IF EXISTS (SELECT [langId] FROM [KeywordClouds] WHERE [langId] = @langId)
        UPDATE [KeywordClouds] SET [html] = @html WHERE [langId] = @langId;
    ELSE
        INSERT INTO [KeywordClouds] ([langId], [html]) VALUES (@langId, @html);
END
GO

-- Ads: the POI and its ad ------------------------------------------------------------------------------

-- The POI's details with its ad's id (NULL when the POI has no ad).
CREATE PROCEDURE [getAdsPOIByGuid]
    @poiId nvarchar(50)
AS
BEGIN
    SELECT TOP 1 a.[id], f.[Name], f.[Postal], f.[Countrydistrict], f.[Settlementdistrict], f.[Settlement], f.[Street], f.[House], f.[Phone], f.[Email]
    FROM [fullDescription] f LEFT JOIN [Ads] a ON a.[poi_id] = f.[id_poi]
    WHERE f.[id_poi] = @poiId;
END
GO

-- The ad's POI with its details.
CREATE PROCEDURE [getAdsPOIById]
    @adsId int
AS
BEGIN
    SELECT a.[poi_id] AS [idPoi], f.[Name], f.[Postal], f.[Countrydistrict], f.[Settlementdistrict], f.[Settlement], f.[Street], f.[House], f.[Phone], f.[Email]
    FROM [Ads] a LEFT JOIN [fullDescription] f ON f.[id_poi] = a.[poi_id]
    WHERE a.[id] = @adsId;
END
GO

-- Stores a new ad (@id 0 or -1; @id receives its id) or changes the ad @id, then its active types.
CREATE PROCEDURE [updateAdsDetails]
    @id                  int OUTPUT,
    @poiId               nvarchar(50) = NULL,
    @clientName          nvarchar(50) = NULL,
    @clientContacts      nvarchar(1000) = NULL,
    @note                ntext = NULL,
    @searchUpType        bit,
    @leftPanelBannerType bit,
    @keywordCloud        bit,
    @catalogDesc         bit,
    @catalogFlag         bit,
    @catalogType         bit,
    @textLinkType        bit
AS
BEGIN
    IF @id IS NULL OR @id <= 0
    BEGIN
        INSERT INTO [Ads] ([poi_id], [client_name], [client_contacts], [note]) VALUES (@poiId, @clientName, @clientContacts, @note);
        SET @id = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE [Ads] SET [poi_id] = @poiId, [client_name] = @clientName, [client_contacts] = @clientContacts, [note] = @note WHERE [id] = @id;

    IF EXISTS (SELECT [id] FROM [Ads] WHERE [id] = @id)
    BEGIN
        DELETE FROM [AdsTypes] WHERE [ads_id] = @id;
        IF @searchUpType = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 1);
        IF @leftPanelBannerType = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 2);
        IF @keywordCloud = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 3);
        IF @catalogDesc = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 4);
        IF @catalogFlag = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 5);
        IF @catalogType = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 6);
        IF @textLinkType = 1 INSERT INTO [AdsTypes] ([ads_id], [ads_type]) VALUES (@id, 7);
    END
END
GO

-- The ad's client and note, then its active types.
CREATE PROCEDURE [getAdsDetails]
    @id int
AS
BEGIN
    SELECT [client_name], [client_contacts], [note] FROM [Ads] WHERE [id] = @id;
    SELECT [ads_type] FROM [AdsTypes] WHERE [ads_id] = @id ORDER BY [ads_type];
END
GO

-- Removes the ad with all its rows.
CREATE PROCEDURE [deleteAds]
    @adsId int
AS
BEGIN
    DELETE FROM [AdsTypes] WHERE [ads_id] = @adsId;
    DELETE FROM [AdsFiles] WHERE [ads_id] = @adsId;
    DELETE FROM [AdsCatalogTypes] WHERE [ads_id] = @adsId;
    DELETE FROM [AdsTextLinks] WHERE [ads_id] = @adsId;
    DELETE FROM [AdsBanners] WHERE [ads_id] = @adsId;
    DELETE FROM [Ads] WHERE [id] = @adsId;
END
GO

-- Ads: the lists that Advertisement.SyncData caches ---------------------------------------------------

CREATE PROCEDURE [getAdsSearchUp]
AS
BEGIN
    SELECT a.[poi_id] AS [poiId] FROM [Ads] a INNER JOIN [AdsTypes] t ON t.[ads_id] = a.[id] WHERE t.[ads_type] = 1 ORDER BY a.[id];
END
GO

CREATE PROCEDURE [getAdsCatalogDesc]
AS
BEGIN
    SELECT a.[poi_id] AS [poiId] FROM [Ads] a INNER JOIN [AdsTypes] t ON t.[ads_id] = a.[id] WHERE t.[ads_type] = 4 ORDER BY a.[id];
END
GO

CREATE PROCEDURE [getAdsCatalogFlag]
AS
BEGIN
    SELECT a.[id], a.[poi_id] AS [poiId] FROM [Ads] a INNER JOIN [AdsTypes] t ON t.[ads_id] = a.[id] WHERE t.[ads_type] = 5 ORDER BY a.[id];
END
GO

-- The POIs of each catalog, ordered by catalog (the C# groups consecutive rows).
CREATE PROCEDURE [getAdsCatalogType]
AS
BEGIN
    SELECT c.[catalog_id], a.[poi_id]
    FROM [AdsCatalogTypes] c
         INNER JOIN [Ads] a ON a.[id] = c.[ads_id]
         INNER JOIN [AdsTypes] t ON t.[ads_id] = a.[id] AND t.[ads_type] = 6
    ORDER BY c.[catalog_id], a.[id];
END
GO

-- Ads: files, catalog types, text links, banners ------------------------------------------------------

CREATE PROCEDURE [addAdsFile]
    @adsId       int,
    @adsType     int,
    @fileContent varbinary(max),
    @fileType    varchar(100) = NULL
AS
BEGIN
    IF EXISTS (SELECT [ads_id] FROM [AdsFiles] WHERE [ads_id] = @adsId AND [ads_type] = @adsType)
        UPDATE [AdsFiles] SET [file_content] = @fileContent, [file_type] = @fileType WHERE [ads_id] = @adsId AND [ads_type] = @adsType;
    ELSE
        INSERT INTO [AdsFiles] ([ads_id], [ads_type], [file_content], [file_type]) VALUES (@adsId, @adsType, @fileContent, @fileType);
END
GO

CREATE PROCEDURE [getAdsFile]
    @adsId   int,
    @adsType int
AS
BEGIN
    SELECT [file_content], [file_type] FROM [AdsFiles] WHERE [ads_id] = @adsId AND [ads_type] = @adsType;
END
GO

-- Replaces the ad's catalogs. @data: comma-separated entries "catalogId:includeSubtree", e.g. "12:1,40:0"
-- (an entry without ':' has an empty flag).
CREATE PROCEDURE [addAdsCatalogType]
    @adsId int,
    @data  nvarchar(max) = NULL
AS
BEGIN
    DECLARE @rest nvarchar(max), @entry nvarchar(max), @comma int, @colon int;
    DELETE FROM [AdsCatalogTypes] WHERE [ads_id] = @adsId;
    SET @rest = CONCAT(@data, ',');
    WHILE CHARINDEX(',', @rest) > 0
    BEGIN
        SET @comma = CHARINDEX(',', @rest);
        SET @entry = LEFT(@rest, @comma - 1);
        SET @rest = SUBSTRING(@rest, @comma + 1, LEN(@rest));
        SET @colon = CHARINDEX(':', CONCAT(@entry, ':'));
        IF @comma > 1
            INSERT INTO [AdsCatalogTypes] ([ads_id], [catalog_id], [catalog_name])
            VALUES (@adsId, LEFT(@entry, @colon - 1), SUBSTRING(@entry, @colon + 1, LEN(@entry)));
    END
END
GO

CREATE PROCEDURE [getAdsCatalogTypeById]
    @adsId int
AS
BEGIN
    SELECT [catalog_id], [catalog_name] FROM [AdsCatalogTypes] WHERE [ads_id] = @adsId ORDER BY [catalog_id];
END
GO

CREATE PROCEDURE [addAdsTextLinkType]
    @adsId           int,
    @linkHref        nvarchar(1000) = NULL,
    @linkText        nvarchar(250) = NULL,
    @extraText       nvarchar(1000) = NULL,
    @catalogTab      bit,
    @mainTab         bit,
    @myMapsTab       bit,
    @routesTab       bit,
    @selectedObjsTab bit,
    @busTab          bit
AS
BEGIN
    DELETE FROM [AdsTextLinks] WHERE [ads_id] = @adsId;
    INSERT INTO [AdsTextLinks] ([ads_id], [link_href], [link_text], [extra_text], [catalog_tab], [main_tab], [mymaps_tab], [routes_tab], [selectedobj_tab], [bus_tab])
    VALUES (@adsId, @linkHref, @linkText, @extraText, @catalogTab, @mainTab, @myMapsTab, @routesTab, @selectedObjsTab, @busTab);
END
GO

CREATE PROCEDURE [getAdsTextLinkTypeById]
    @adsId int
AS
BEGIN
    SELECT [link_href], [link_text], [extra_text], [catalog_tab], [main_tab], [mymaps_tab], [routes_tab], [selectedobj_tab], [bus_tab]
    FROM [AdsTextLinks] WHERE [ads_id] = @adsId;
END
GO

-- The active text links placed on any of the asked tabs.
CREATE PROCEDURE [getAdsTextLinkType]
    @catalogTab      bit,
    @mainTab         bit,
    @myMapsTab       bit,
    @routesTab       bit,
    @selectedObjsTab bit,
    @busTab          bit
AS
BEGIN
    SELECT l.[ads_id], l.[link_href], l.[link_text], l.[extra_text]
    FROM [AdsTextLinks] l INNER JOIN [AdsTypes] t ON t.[ads_id] = l.[ads_id] AND t.[ads_type] = 7
    WHERE (@catalogTab = 1 AND l.[catalog_tab] = 1) OR (@mainTab = 1 AND l.[main_tab] = 1) OR (@myMapsTab = 1 AND l.[mymaps_tab] = 1)
       OR (@routesTab = 1 AND l.[routes_tab] = 1) OR (@selectedObjsTab = 1 AND l.[selectedobj_tab] = 1) OR (@busTab = 1 AND l.[bus_tab] = 1)
    ORDER BY l.[ads_id];
END
GO

CREATE PROCEDURE [addAdsBanner]
    @adsId           int,
    @bannerLink      varchar(1500) = NULL,
    @height          int,
    @width           int,
    @catalogTab      bit,
    @mainTab         bit,
    @myMapsTab       bit,
    @routesTab       bit,
    @selectedObjsTab bit,
    @busTab          bit
AS
BEGIN
    DELETE FROM [AdsBanners] WHERE [ads_id] = @adsId;
    INSERT INTO [AdsBanners] ([ads_id], [banner_link], [height], [width], [catalog_tab], [main_tab], [mymaps_tab], [routes_tab], [selectedobj_tab], [bus_tab])
    VALUES (@adsId, @bannerLink, @height, @width, @catalogTab, @mainTab, @myMapsTab, @routesTab, @selectedObjsTab, @busTab);
END
GO

CREATE PROCEDURE [getAdsBannerById]
    @adsId int
AS
BEGIN
    SELECT [banner_link], [height], [width], [catalog_tab], [main_tab], [mymaps_tab], [routes_tab], [selectedobj_tab], [bus_tab]
    FROM [AdsBanners] WHERE [ads_id] = @adsId;
END
GO

-- The active banners placed on any of the asked tabs, with the type of their file.
CREATE PROCEDURE [getAdsBanner]
    @catalogTab      bit,
    @mainTab         bit,
    @myMapsTab       bit,
    @routesTab       bit,
    @selectedObjsTab bit,
    @busTab          bit
AS
BEGIN
    SELECT b.[ads_id], b.[banner_link], b.[height], b.[width], f.[file_type]
    FROM [AdsBanners] b
         INNER JOIN [AdsTypes] t ON t.[ads_id] = b.[ads_id] AND t.[ads_type] = 2
         LEFT JOIN [AdsFiles] f ON f.[ads_id] = b.[ads_id] AND f.[ads_type] = 2
    WHERE (@catalogTab = 1 AND b.[catalog_tab] = 1) OR (@mainTab = 1 AND b.[main_tab] = 1) OR (@myMapsTab = 1 AND b.[mymaps_tab] = 1)
       OR (@routesTab = 1 AND b.[routes_tab] = 1) OR (@selectedObjsTab = 1 AND b.[selectedobj_tab] = 1) OR (@busTab = 1 AND b.[bus_tab] = 1)
    ORDER BY b.[ads_id];
END
GO
