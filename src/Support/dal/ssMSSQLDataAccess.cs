using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DGL.MCT.TMS;
using BRIVIVEL.Base.Figures;
using DGL.GEO.TMS;
using System.Drawing;

namespace Support.dal
{
    /// <summary>
    /// SQL Server implementation of ssDataAccess: each override maps one operation of the base
    /// class onto one of the commands prepared in the constructor, so changing a query means
    /// changing both its constructor text and the column names or positions its method reads.
    /// </summary>
    internal class ssMSSQLDataAccess : ssDataAccess
    {
        /// <summary>
        /// Connection string read from the configuration key "DBConnectionString_map"; the POI,
        /// building icon, [Pictures] and district commands that read [POI], [POIs], [POIs1],
        /// [Pictures], [IconLocations] and [Districts] connect with it.
        /// </summary>
        string ConnectionString;
        /// <summary>
        /// Connection string read from the key "DBConnectionString2"; every report, feedback,
        /// new-POI, view-log, MyMap, news, keyword-cloud and advertising command, plus the three
        /// commands over [PoiPicture], connects with it.
        /// </summary>
        string ConnectionString2;

        #region Prepared Statements

        /// <summary>
        /// Each field below holds one command built once in the constructor with its own
        /// SqlConnection and parameter collection, and the methods use the command object itself as
        /// their lock. No two fields share a connection, so holding the lock of one command does
        /// not block any other operation; only callers of the same operation wait for each other.
        /// </summary>
        private SqlCommand cmdGetDistrictByAdminID;
        private SqlCommand cmdGetPOIByID;
        private SqlCommand cmdBuildingIcons;
        /// <summary>
        /// Reads [POIs]; the similarly named cmdGetAllPOI reads the [POI] table and uses different
        /// parameter names.
        /// </summary>
        private SqlCommand cmdGetAllPOIs;
        private SqlCommand cmdGetAllPOI;
        private SqlCommand cmdGetPOIsByIDs;
        private SqlCommand cmdGetAllPOIs1_az;
        private SqlCommand cmdGetAllPOIs1_en;
        private SqlCommand cmdGetAllPOIs1_ru;
        private SqlCommand cmdSearchByTextPOIs_az;
        private SqlCommand cmdSearchByTextPOIs_en;
        private SqlCommand cmdSearchByTextPOIs_ru;
        private SqlCommand cmdSearchByCoordinatesPOIs_az;
        private SqlCommand cmdSearchByCoordinatesPOIs_en;
        private SqlCommand cmdSearchByCoordinatesPOIs_ru;
        private SqlCommand cmdGetPictureBytes;
        private SqlCommand cmdGetPOIPictureBytes;
        private SqlCommand cmdGetPOIThumbnailBytes;
        private SqlCommand cmdGetPOIPictureIDs;
        private SqlCommand cmdGetIPCount;
        private SqlCommand cmdAddReport;
        private SqlCommand cmdGetReportByID;
        private SqlCommand cmdAddNewPOI;
        private SqlCommand cmdAddNewPOIXY;
        private SqlCommand cmdLogPOIView;
        private SqlCommand cmdAddFeedback;
        private SqlCommand cmdAddNewMyMap;
        private SqlCommand cmdGetMyMapByID;
        private SqlCommand cmdDeleteMyMypByID;
        private SqlCommand cmdGetMyMaps;
        private SqlCommand cmdAddMyMapPoint;
        private SqlCommand cmdGetMyMapPointByID;
        private SqlCommand cmdDeleteMyMapPoint;
        private SqlCommand cmdUpdateMyMapPoint;
        private SqlCommand cmdAddMyMapLine;
        private SqlCommand cmdGetMyMapLineByID;
        private SqlCommand cmdUpdateMyMapLine;
        private SqlCommand cmdDeleteMyMapLine;
        private SqlCommand cmdGetMyMapViewByID;
        private SqlCommand cmdGetMyMapViewPointByID;
        private SqlCommand cmdGetMyMapViewLineByID;
        private SqlCommand cmdUpdateMyMap;
        private SqlCommand cmdGetNewsForMapPanel;
        private SqlCommand cmdGetKeywordCloud;
        private SqlCommand cmdUpdateKeywordCloud;
        private SqlCommand cmdGetAdsPOIByGuid;
        private SqlCommand cmdGetAdsPOIById;
        private SqlCommand cmdUpdateAdsDetails;
        private SqlCommand cmdGetAdsDetails;
        private SqlCommand cmdGetAdsSearchUp;
        private SqlCommand cmdGetAdsCatalogDesc;
        private SqlCommand cmdGetAdsCatalogFlag;
        private SqlCommand cmdAddAdsFile;
        private SqlCommand cmdGetAdsFile;
        private SqlCommand cmdAddAdsCatalogType;
        private SqlCommand cmdGetAdsCatalogTypeById;
        private SqlCommand cmdGetAdsCatalogType;
        private SqlCommand cmdGetMyMapExportByID;
        private SqlCommand cmdAddAdsTextLink;
        private SqlCommand cmdGetAdsTextLinkById;
        private SqlCommand cmdGetAdsTextLink;
        private SqlCommand cmdAddAdsBanner;
        private SqlCommand cmdGetAdsBannerById;
        private SqlCommand cmdGetAdsBanner;
        private SqlCommand cmdDeleteAds;
        
        private SqlCommand BuildSqlCommandSelectForGIS(string rqFields, string rqFromtable, string rqWhere, string rqSuffix, string ConnectionString)
        {
            SqlCommand lvCmd; //result
            // With no where clause given, the default filter keeps rows whose extent [XMin..XMax]
            // by [YMin..YMax] overlaps the requested box and whose scale range [SMin..SMax]
            // contains @Scale. Example: a row with XMin 10 and XMax 20 matches a request for
            // 15..30 on X, because 15<=20 and 10<=30; a row with XMax 14 does not, because 15<=14
            // fails.
            if ((rqWhere == null) || (rqWhere == String.Empty))
            {
                lvCmd = new SqlCommand("select " + rqFields + " from " + rqFromtable + " where " +
                    "((@XMin<=[XMax]) and ([XMin]<=@XMax) and (@YMin<=[YMax]) and ([YMin]<=@YMax) and ([SMin]<=@Scale) and (@Scale<=[SMax])) " +
                    rqSuffix, new SqlConnection(ConnectionString));

            }
            else
            {
                // A caller-supplied where clause replaces the overlap test completely; rqSuffix is
                // appended after it in both branches, so it can carry an ORDER BY or similar tail.
                lvCmd = new SqlCommand("select " + rqFields + " from " + rqFromtable + " where " +
                    rqWhere + " " + rqSuffix,
                    new SqlConnection(ConnectionString));
            }

            // The five parameters are added in this order after the text is set, so a caller may
            // address them by name or by index 0..4; index access depends on this order staying
            // the same.
            hAddParam(lvCmd, "@XMin", SqlDbType.Int);
            hAddParam(lvCmd, "@XMax", SqlDbType.Int);
            hAddParam(lvCmd, "@YMin", SqlDbType.Int);
            hAddParam(lvCmd, "@YMax", SqlDbType.Int);
            hAddParam(lvCmd, "@Scale", SqlDbType.Int);
            return lvCmd;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Reads both connection strings, then builds every command: its SQL text or stored
        /// procedure name, a fresh unopened connection and its declared parameters without values.
        /// No database round trip happens here; connections open only inside the methods that use
        /// them, so an unreachable server shows up on the first call of an operation rather than at
        /// construction.
        /// </summary>
        public ssMSSQLDataAccess()
        {
            ConnectionString = Support.config.ssConfiguration.getStringParameter("DBConnectionString_map");
            ConnectionString2 = Support.config.ssConfiguration.getStringParameter("DBConnectionString2");

            // Keeps rows whose single point (X,Y) lies inside the inclusive box and whose
            // [SMin..SMax] scale range includes @Scale; unlike the overlap test of
            // BuildSqlCommandSelectForGIS, this tests one point per row, not an extent.
            cmdGetAllPOIs = new SqlCommand();
            cmdGetAllPOIs.Connection = new SqlConnection();
            cmdGetAllPOIs.Connection.ConnectionString = ConnectionString;
            cmdGetAllPOIs.CommandText = "select [X],[Y],[Type] from [POIs] where ((@XMin<=[X]) and ([X]<=@XMax) and (@YMin<=[Y]) and ([Y]<=@YMax) and ([SMin]<=@Scale) and (@Scale<=[SMax]))";
            hAddParam(cmdGetAllPOIs, "@XMin", SqlDbType.Int);
            hAddParam(cmdGetAllPOIs, "@XMax", SqlDbType.Int);
            hAddParam(cmdGetAllPOIs, "@YMin", SqlDbType.Int);
            hAddParam(cmdGetAllPOIs, "@YMax", SqlDbType.Int);
            hAddParam(cmdGetAllPOIs, "@Scale", SqlDbType.Int);

            // Same point-in-box and scale test as cmdGetAllPOIs, but over [POI] and with
            // parameters spelled @MinX, @MaxX, @MinY and @MaxY; code that sets them by name has to
            // use these spellings.
            cmdGetAllPOI = new SqlCommand();
            cmdGetAllPOI.Connection = new SqlConnection();
            cmdGetAllPOI.Connection.ConnectionString = ConnectionString;
            cmdGetAllPOI.CommandText = "select [X],[Y],[Type] from [POI] where ((@MinX<=[X]) and ([X]<=@MaxX) and (@MinY<=[Y]) and ([Y]<=@MaxY) and ([SMin]<=@Scale) and (@Scale<=[SMax]))";
            hAddParam(cmdGetAllPOI, "@MinX", SqlDbType.Int);
            hAddParam(cmdGetAllPOI, "@MaxX", SqlDbType.Int);
            hAddParam(cmdGetAllPOI, "@MinY", SqlDbType.Int);
            hAddParam(cmdGetAllPOI, "@MaxY", SqlDbType.Int);
            hAddParam(cmdGetAllPOI, "@Scale", SqlDbType.Int);

            cmdGetPOIsByIDs = new SqlCommand();
            cmdGetPOIsByIDs.Connection = new SqlConnection();
            cmdGetPOIsByIDs.Connection.ConnectionString = ConnectionString;

            #region POIs1
            // The three [POIs1] commands differ only in which name column they return (Name_az,
            // Name_en or Name_ru). Their text has no WHERE clause, so executing one returns every
            // row of [POIs1] with its ID, position, type, name and photo.
            cmdGetAllPOIs1_az = new SqlCommand();
            cmdGetAllPOIs1_az.Connection = new SqlConnection();
            cmdGetAllPOIs1_az.Connection.ConnectionString = ConnectionString;
            cmdGetAllPOIs1_az.CommandText = "select [ID],[X],[Y],[Type],[Name_az], [Photo] from [POIs1]";
            hAddParam(cmdGetAllPOIs1_az, "@MinX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_az, "@MaxX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_az, "@MinY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_az, "@MaxY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_az, "@Scale", SqlDbType.Float);

            cmdGetAllPOIs1_en = new SqlCommand();
            cmdGetAllPOIs1_en.Connection = new SqlConnection();
            cmdGetAllPOIs1_en.Connection.ConnectionString = ConnectionString;
            cmdGetAllPOIs1_en.CommandText = "select [ID],[X],[Y],[Type],[Name_en], [Photo] from [POIs1]";
            hAddParam(cmdGetAllPOIs1_en, "@MinX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_en, "@MaxX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_en, "@MinY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_en, "@MaxY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_en, "@Scale", SqlDbType.Float);

            cmdGetAllPOIs1_ru = new SqlCommand();
            cmdGetAllPOIs1_ru.Connection = new SqlConnection();
            cmdGetAllPOIs1_ru.Connection.ConnectionString = ConnectionString;
            cmdGetAllPOIs1_ru.CommandText = "select [ID],[X],[Y],[Type],[Name_ru], [Photo] from [POIs1]";
            hAddParam(cmdGetAllPOIs1_ru, "@MinX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_ru, "@MaxX", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_ru, "@MinY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_ru, "@MaxY", SqlDbType.Float);
            hAddParam(cmdGetAllPOIs1_ru, "@Scale", SqlDbType.Float);

            #endregion

            // Text search: @ST is compared with LIKE, so the caller supplies any wildcards;
            // "%park%" matches names containing that word, while "park" alone matches only names
            // equal to it under the column's collation. Each language column is aliased to [Name]
            // so one reader loop can serve all three variants.
            cmdSearchByTextPOIs_az = new SqlCommand();
            cmdSearchByTextPOIs_az.Connection = new SqlConnection();
            cmdSearchByTextPOIs_az.Connection.ConnectionString = ConnectionString;
            cmdSearchByTextPOIs_az.CommandText = "select [X], [Y], [Name_az] as [Name] from [POI] where [Name_az] like @ST";
            hAddParam(cmdSearchByTextPOIs_az, "@ST", SqlDbType.NVarChar);

            cmdSearchByTextPOIs_en = new SqlCommand();
            cmdSearchByTextPOIs_en.Connection = new SqlConnection();
            cmdSearchByTextPOIs_en.Connection.ConnectionString = ConnectionString;
            cmdSearchByTextPOIs_en.CommandText = "select [X], [Y], [Name_en] as [Name] from [POI] where [Name_en] like @ST";
            hAddParam(cmdSearchByTextPOIs_en, "@ST", SqlDbType.NVarChar);

            cmdSearchByTextPOIs_ru = new SqlCommand();
            cmdSearchByTextPOIs_ru.Connection = new SqlConnection();
            cmdSearchByTextPOIs_ru.Connection.ConnectionString = ConnectionString;
            cmdSearchByTextPOIs_ru.CommandText = "select [X], [Y], [Name_ru] as [Name] from [POI] where [Name_ru] like @ST";
            hAddParam(cmdSearchByTextPOIs_ru, "@ST", SqlDbType.NVarChar);

            // Nearby search around (@X,@Y) in the _az variant keeps rows strictly inside a square
            // of half-width 100000 units; with @X=500000 the integer X values 400001 through
            // 599999 pass. Name and street columns are aliased to [Name] and [Street] so readers
            // see the same column names for every language.
            cmdSearchByCoordinatesPOIs_az = new SqlCommand();
            cmdSearchByCoordinatesPOIs_az.Connection = new SqlConnection();
            cmdSearchByCoordinatesPOIs_az.Connection.ConnectionString = ConnectionString;
            cmdSearchByCoordinatesPOIs_az.CommandText = "select [X], [Y], [Name_az] as [Name], [Street_az] as [Street],[House],[Postal],[Phone],[Fax],[Email] " +
                                                        "from [POI] where (@X-100000 < [X]) and ([X] < @X+100000) and (@Y-100000 < [Y]) and ([Y] < @Y+100000)";
            hAddParam(cmdSearchByCoordinatesPOIs_az, "@X", SqlDbType.Int);
            hAddParam(cmdSearchByCoordinatesPOIs_az, "@Y", SqlDbType.Int);

            // The _en variant uses a half-width of 10000 units, so @X=500000 keeps X values 490001
            // through 509999.
            cmdSearchByCoordinatesPOIs_en = new SqlCommand();
            cmdSearchByCoordinatesPOIs_en.Connection = new SqlConnection();
            cmdSearchByCoordinatesPOIs_en.Connection.ConnectionString = ConnectionString;
            cmdSearchByCoordinatesPOIs_en.CommandText = "select [X], [Y], [Name_en] as [Name], [Street_en] as [Street],[House],[Postal],[Phone],[Fax],[Email] " +
                                                        "from [POI] where (@X-10000 < [X]) and ([X] < @X+10000) and (@Y-10000 < [Y]) and ([Y] < @Y+10000)";
            hAddParam(cmdSearchByCoordinatesPOIs_en, "@X", SqlDbType.Int);
            hAddParam(cmdSearchByCoordinatesPOIs_en, "@Y", SqlDbType.Int);

            // The _ru variant also uses a half-width of 10000 units around (@X,@Y).
            cmdSearchByCoordinatesPOIs_ru = new SqlCommand();
            cmdSearchByCoordinatesPOIs_ru.Connection = new SqlConnection();
            cmdSearchByCoordinatesPOIs_ru.Connection.ConnectionString = ConnectionString;
            cmdSearchByCoordinatesPOIs_ru.CommandText = "select [X], [Y], [Name_ru] as [Name], [Street_ru] as [Street],[House],[Postal],[Phone],[Fax],[Email] " +
                                                        "from [POI] where (@X-10000 < [X]) and ([X] < @X+10000) and (@Y-10000 < [Y]) and ([Y] < @Y+10000)";
            hAddParam(cmdSearchByCoordinatesPOIs_ru, "@X", SqlDbType.Int);
            hAddParam(cmdSearchByCoordinatesPOIs_ru, "@Y", SqlDbType.Int);

            // Picture lookup by a Guid key and a VarChar type tag; ExecuteScalar on it returns the
            // [Body] of the first matching row.
            cmdGetPictureBytes = new SqlCommand();
            cmdGetPictureBytes.Connection = new SqlConnection();
            cmdGetPictureBytes.Connection.ConnectionString = ConnectionString;
            cmdGetPictureBytes.CommandText = "select [Body] from [Pictures] where ([PID]=@PID) and ([PType]=@PType)";
            hAddParam(cmdGetPictureBytes, "@PID", SqlDbType.UniqueIdentifier);
            hAddParam(cmdGetPictureBytes, "@PType", SqlDbType.VarChar);

            // Joins each picture to its [fullDescription] row through [PoiID] = [ID] and keeps
            // those whose float X and Y lie strictly inside the box; GetPOIPictureBytes(double,
            // double) then picks the nearest of them. GetPOIPictureBytes(int) borrows this
            // command's connection for its own query.
            cmdGetPOIPictureBytes = new SqlCommand();
            cmdGetPOIPictureBytes.Connection = new SqlConnection();
            cmdGetPOIPictureBytes.Connection.ConnectionString = ConnectionString2;
            cmdGetPOIPictureBytes.CommandText = @" select [Picture], [X], [Y] from [PoiPicture] INNER JOIN [fullDescription] ON [PoiPicture].[PoiID] = [fullDescription].[ID] 
                                                    where ([fullDescription].[X] > @X_MIN) and ([fullDescription].[X] < @X_MAX) 
                                                    and([fullDescription].[Y] > @Y_MIN) and([fullDescription].[Y] < @Y_MAX)";
            hAddParam(cmdGetPOIPictureBytes, "@X_MIN", SqlDbType.Float);
            hAddParam(cmdGetPOIPictureBytes, "@X_MAX", SqlDbType.Float);
            hAddParam(cmdGetPOIPictureBytes, "@Y_MIN", SqlDbType.Float);
            hAddParam(cmdGetPOIPictureBytes, "@Y_MAX", SqlDbType.Float);

            // Lists the [PoiPicture] IDs of one POI, matched through [fullDescription].[id_poi], a
            // string key distinct from the integer [fullDescription].[ID] that
            // [PoiPicture].[PoiID] refers to.
            cmdGetPOIPictureIDs = new SqlCommand();
            cmdGetPOIPictureIDs.Connection = new SqlConnection(ConnectionString2);
            cmdGetPOIPictureIDs.CommandText = @"SELECT [PoiPicture].[ID]
                                                FROM [PoiPicture], [fullDescription] 
                                                WHERE [PoiPicture].[PoiID] = [fullDescription].[ID] AND [fullDescription].[id_poi] = @poiId";
            cmdGetPOIPictureIDs.Parameters.Add("@poiId", SqlDbType.NVarChar);

            // TOP 1 returns a single [Icon] even when the POI has several pictures; with no ORDER
            // BY, which picture supplies it is left to the server.
            cmdGetPOIThumbnailBytes = new SqlCommand();
            cmdGetPOIThumbnailBytes.Connection = new SqlConnection();
            cmdGetPOIThumbnailBytes.Connection.ConnectionString = ConnectionString2;
            cmdGetPOIThumbnailBytes.CommandText = "select TOP 1 [Icon] from [PoiPicture], [fullDescription] " +
                                                "WHERE [fullDescription].[id_poi] = @idPOI AND [PoiPicture].[PoiID] = [fullDescription].[ID]";
            cmdGetPOIThumbnailBytes.Parameters.Add("@idPOI", SqlDbType.NVarChar);

            // Pairs each icon placement in [IconLocations] with its image [Body] from
            // [IconCollection] through IconID, under the point-in-box and scale test.
            // GetAllBuildings reads the result by column position 0..4 in the order of this select
            // list, so reordering the list changes what it reads.
            cmdBuildingIcons = new SqlCommand();
            cmdBuildingIcons.Connection = new SqlConnection();
            cmdBuildingIcons.Connection.ConnectionString = ConnectionString;
            cmdBuildingIcons.CommandText = "select [X],[Y],[SizeX],[SizeY],[Body] from [IconLocations],[IconCollection] where ((@XMin<=[X]) and ([X]<=@XMax) and (@YMin<=[Y]) and ([Y]<=@YMax) and ([SMin]<=@Scale) and (@Scale<=[SMax])) and ([IconLocations].[IconID]=[IconCollection].ID)";
            hAddParam(cmdBuildingIcons, "@XMin", SqlDbType.Int);
            hAddParam(cmdBuildingIcons, "@XMax", SqlDbType.Int);
            hAddParam(cmdBuildingIcons, "@YMin", SqlDbType.Int);
            hAddParam(cmdBuildingIcons, "@YMax", SqlDbType.Int);
            hAddParam(cmdBuildingIcons, "@Scale", SqlDbType.Int);


            // Returns the X and Y of one [POI] row by its integer ID; TOP 1 limits the result to a
            // single row.
            cmdGetPOIByID = new SqlCommand();
            cmdGetPOIByID.Connection = new SqlConnection();
            cmdGetPOIByID.Connection.ConnectionString = ConnectionString;
            cmdGetPOIByID.CommandText = "select top 1 [X],[Y] from [POI] where (ID = (@ID))";
            hAddParam(cmdGetPOIByID, "@ID", SqlDbType.Int);

            // Returns the bounding box of the district whose ID_Admin matches, as four columns in
            // XMin, XMax, YMin, YMax order.
            cmdGetDistrictByAdminID = new SqlCommand();
            cmdGetDistrictByAdminID.Connection = new SqlConnection();
            cmdGetDistrictByAdminID.Connection.ConnectionString = ConnectionString;
            cmdGetDistrictByAdminID.CommandText = "select top 1 [XMin],[XMax],[YMin],[YMax] from [Districts] where (ID_Admin = (@ID))";
            hAddParam(cmdGetDistrictByAdminID, "@ID", SqlDbType.Int);

            // Counts [ReportIPs] rows for one address; both cmdAddReport and cmdAddFeedback add a
            // row there, so the count covers reports and feedback together.
            cmdGetIPCount = new SqlCommand();
            cmdGetIPCount.Connection = new SqlConnection(ConnectionString2);
            cmdGetIPCount.CommandText = "SELECT COUNT(*) FROM [ReportIPs] WHERE [ip] = @ip";
            cmdGetIPCount.Parameters.Add("@ip", SqlDbType.VarChar);

            // Two INSERT statements in one batch: the report itself and a [ReportIPs] row for the
            // same @ip, which is the row GetReportIPCount counts. The message travels as NText.
            cmdAddReport = new SqlCommand();
            cmdAddReport.Connection = new SqlConnection(ConnectionString2);
            cmdAddReport.CommandText = @"INSERT INTO [Reports] ([ip], [x], [y], [message], [date]) VALUES (@ip, @x, @y, @message, @date);
            INSERT INTO [ReportIPs] ([ip]) VALUES (@ip);";
            cmdAddReport.Parameters.Add("@ip", SqlDbType.VarChar);
            cmdAddReport.Parameters.Add("@x", SqlDbType.Float);
            cmdAddReport.Parameters.Add("@y", SqlDbType.Float);
            cmdAddReport.Parameters.Add("@message", SqlDbType.NText);
            cmdAddReport.Parameters.Add("@date", SqlDbType.DateTime);

            // Reads one report by id; its column names are the ones GetProblemReportByID reads by
            // name.
            cmdGetReportByID = new SqlCommand();
            cmdGetReportByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetReportByID.CommandText = "SELECT [ip], [x], [y], [message], [date] FROM [Reports] WHERE id = @id";
            cmdGetReportByID.Parameters.Add("@id", SqlDbType.Int);

            // @email fills both [Email] and [Answer_to], and the batch also logs @ip in
            // [ReportIPs], so one call writes two rows.
            cmdAddFeedback = new SqlCommand();
            cmdAddFeedback.Connection = new SqlConnection(ConnectionString2);
            cmdAddFeedback.CommandText = @"INSERT INTO [Feedbacks] ([UserID], [IP], [Name], [Email], [Msg], [Date],[Answer_to])
												   VALUES (@userid, @ip, @name, @email, @msg, @date, @email);
												   INSERT INTO [ReportIPs] ([ip]) VALUES (@ip);";
            cmdAddFeedback.Parameters.Add("@userid", SqlDbType.Int);
            cmdAddFeedback.Parameters.Add("@ip", SqlDbType.VarChar);
            cmdAddFeedback.Parameters.Add("@name", SqlDbType.NVarChar);
            cmdAddFeedback.Parameters.Add("@email", SqlDbType.VarChar);
            cmdAddFeedback.Parameters.Add("@msg", SqlDbType.NText);
            cmdAddFeedback.Parameters.Add("@date", SqlDbType.DateTime);

            // Adds a submitted firm to [TempFirm] with [New_ADDed] set to 1; the @Street value is
            // written into the [Street_az] column, and this variant leaves X and Y out.
            cmdAddNewPOI = new SqlCommand();
            cmdAddNewPOI.Connection = new SqlConnection(ConnectionString2);
            cmdAddNewPOI.CommandText = @"INSERT  INTO [TempFirm] (  [FirmName], [KratkoeOpisanie],[Street_az], [KontaktnoeLico], [New_ADDed])
            VALUES ( @FirmName,  @KratkoeOpisanie,  @Street, @KontaktnoeLico, 1);";
            cmdAddNewPOI.Parameters.Add("@FirmName", SqlDbType.NVarChar);
            cmdAddNewPOI.Parameters.Add("@KratkoeOpisanie", SqlDbType.NVarChar);
            cmdAddNewPOI.Parameters.Add("@Street", SqlDbType.NVarChar);
            cmdAddNewPOI.Parameters.Add("@KontaktnoeLico", SqlDbType.NVarChar);

            // Same insert as cmdAddNewPOI plus Float X and Y, for submissions placed on the map.
            cmdAddNewPOIXY = new SqlCommand();
            cmdAddNewPOIXY.Connection = new SqlConnection(ConnectionString2);
            cmdAddNewPOIXY.CommandText = @"INSERT  INTO [TempFirm] ([X], [Y], [FirmName], [KratkoeOpisanie],[Street_az], [KontaktnoeLico], [New_ADDed])
            VALUES (@X, @Y, @FirmName,  @KratkoeOpisanie,  @Street, @KontaktnoeLico, 1);";
            cmdAddNewPOIXY.Parameters.Add("@X", SqlDbType.Float);
            cmdAddNewPOIXY.Parameters.Add("@Y", SqlDbType.Float);
            cmdAddNewPOIXY.Parameters.Add("@FirmName", SqlDbType.NVarChar);
            cmdAddNewPOIXY.Parameters.Add("@KratkoeOpisanie", SqlDbType.NVarChar);
            cmdAddNewPOIXY.Parameters.Add("@Street", SqlDbType.NVarChar);
            cmdAddNewPOIXY.Parameters.Add("@KontaktnoeLico", SqlDbType.NVarChar);

            // Appends one view record per call; the text has no duplicate check, so each view of a
            // POI adds its own row.
            cmdLogPOIView = new SqlCommand();
            cmdLogPOIView.Connection = new SqlConnection(ConnectionString2);
            cmdLogPOIView.CommandText = @"INSERT INTO [LogPOIView] ([id_geopoi], [ip], [date]) VALUES (@id_geopoi, @ip, @date);";
            cmdLogPOIView.Parameters.Add("@id_geopoi", SqlDbType.UniqueIdentifier);
            cmdLogPOIView.Parameters.Add("@ip", SqlDbType.VarChar);
            cmdLogPOIView.Parameters.Add("@date", SqlDbType.DateTime);

            // Stored procedure createMyMap returns the new map's key through the Output parameter
            // @id; @userEmail is declared with size 50, which caps how many characters are sent.
            cmdAddNewMyMap = new SqlCommand();
            cmdAddNewMyMap.Connection = new SqlConnection(ConnectionString2);
            cmdAddNewMyMap.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddNewMyMap.CommandText = "createMyMap";;
            cmdAddNewMyMap.Parameters.Add("@userId", SqlDbType.Int);
            cmdAddNewMyMap.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdAddNewMyMap.Parameters.Add("@name", SqlDbType.NVarChar);
            cmdAddNewMyMap.Parameters.Add("@description", SqlDbType.NText);
            cmdAddNewMyMap.Parameters.Add("@access", SqlDbType.TinyInt);
            cmdAddNewMyMap.Parameters.Add("@lastModified", SqlDbType.DateTime);
            hAddParam(cmdAddNewMyMap, "@id", SqlDbType.Int, ParameterDirection.Output);

            // getMyMapByID takes both the map @id and the @userId and produces up to three result
            // sets (map header, points, line nodes) that GetMyMapByID reads in that order.
            cmdGetMyMapByID = new SqlCommand();
            cmdGetMyMapByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapByID.CommandText = "getMyMapByID"; ;
            cmdGetMyMapByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapByID.Parameters.Add("@userId", SqlDbType.Int);

            // Deletes a map by its id and its owner's id; the field name is used as it stands by
            // DeleteMyMapByID.
            cmdDeleteMyMypByID = new SqlCommand();
            cmdDeleteMyMypByID.Connection = new SqlConnection(ConnectionString2);
            cmdDeleteMyMypByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdDeleteMyMypByID.CommandText = "deleteMyMapByID"; ;
            cmdDeleteMyMypByID.Parameters.Add("@id", SqlDbType.Int);
            cmdDeleteMyMypByID.Parameters.Add("@userId", SqlDbType.Int);

            // getMyMaps lists one row per map of @userId with its id, name and access value.
            cmdGetMyMaps = new SqlCommand();
            cmdGetMyMaps.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMaps.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMaps.CommandText = "getMyMaps"; ;
            cmdGetMyMaps.Parameters.Add("@userId", SqlDbType.Int);

            // addMyMapPoint returns the new point's id through the Output @id, which AddMyMapPoint
            // reads only after a positive row count.
            cmdAddMyMapPoint = new SqlCommand();
            cmdAddMyMapPoint.Connection = new SqlConnection(ConnectionString2);
            cmdAddMyMapPoint.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddMyMapPoint.CommandText = "addMyMapPoint";
            cmdAddMyMapPoint.Parameters.Add("@x", SqlDbType.Float);
            cmdAddMyMapPoint.Parameters.Add("@y", SqlDbType.Float);
            cmdAddMyMapPoint.Parameters.Add("@name", SqlDbType.NVarChar);
            cmdAddMyMapPoint.Parameters.Add("@description", SqlDbType.NText);
            cmdAddMyMapPoint.Parameters.Add("@mapId", SqlDbType.Int);
            cmdAddMyMapPoint.Parameters.Add("@userId", SqlDbType.Int);
            cmdAddMyMapPoint.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdAddMyMapPoint.Parameters.Add("@lastModified", SqlDbType.DateTime);
            cmdAddMyMapPoint.Parameters.Add("@icon", SqlDbType.Int);
            cmdAddMyMapPoint.Parameters.Add("@id", SqlDbType.Int).Direction = ParameterDirection.Output;

            cmdGetMyMapPointByID = new SqlCommand();
            cmdGetMyMapPointByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapPointByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapPointByID.CommandText = "getMyMapPointByID";
            cmdGetMyMapPointByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapPointByID.Parameters.Add("@userId", SqlDbType.Int);

            // Point and line deletions also send @lastModified, the time the caller passes in,
            // alongside the ids.
            cmdDeleteMyMapPoint = new SqlCommand();
            cmdDeleteMyMapPoint.Connection = new SqlConnection(ConnectionString2);
            cmdDeleteMyMapPoint.CommandType = System.Data.CommandType.StoredProcedure;
            cmdDeleteMyMapPoint.CommandText = "deleteMyMapPoint"; ;
            cmdDeleteMyMapPoint.Parameters.Add("@id", SqlDbType.Int);
            cmdDeleteMyMapPoint.Parameters.Add("@userId", SqlDbType.Int);
            cmdDeleteMyMapPoint.Parameters.Add("@lastModified", SqlDbType.DateTime);

            // The parameters are declared in a different order than UpdateMyMapPoint fills them;
            // with CommandType.StoredProcedure, SqlClient sends them by name, so only the names
            // have to match the procedure.
            cmdUpdateMyMapPoint = new SqlCommand();
            cmdUpdateMyMapPoint.Connection = new SqlConnection(ConnectionString2);
            cmdUpdateMyMapPoint.CommandType = System.Data.CommandType.StoredProcedure;
            cmdUpdateMyMapPoint.CommandText = "updateMyMapPoint";
            cmdUpdateMyMapPoint.Parameters.Add("@id", SqlDbType.Int);
            cmdUpdateMyMapPoint.Parameters.Add("@userId", SqlDbType.Int);
            cmdUpdateMyMapPoint.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdUpdateMyMapPoint.Parameters.Add("@name", SqlDbType.NVarChar);
            cmdUpdateMyMapPoint.Parameters.Add("@description", SqlDbType.NText);
            cmdUpdateMyMapPoint.Parameters.Add("@x", SqlDbType.Float);
            cmdUpdateMyMapPoint.Parameters.Add("@y", SqlDbType.Float);
            cmdUpdateMyMapPoint.Parameters.Add("@lastModified", SqlDbType.DateTime);
            cmdUpdateMyMapPoint.Parameters.Add("@icon", SqlDbType.Int);

            // addMyMapLine takes the node coordinates as two VarChar strings @xs and @ys rather
            // than as rows; their format is whatever the procedure parses. The new line's id comes
            // back through @id.
            cmdAddMyMapLine = new SqlCommand();
            cmdAddMyMapLine.Connection = new SqlConnection(ConnectionString2);
            cmdAddMyMapLine.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddMyMapLine.CommandText = "addMyMapLine";
            cmdAddMyMapLine.Parameters.Add("@xs", SqlDbType.VarChar);
            cmdAddMyMapLine.Parameters.Add("@ys", SqlDbType.VarChar);
            cmdAddMyMapLine.Parameters.Add("@mapId", SqlDbType.Int);
            cmdAddMyMapLine.Parameters.Add("@userId", SqlDbType.Int);
            cmdAddMyMapLine.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdAddMyMapLine.Parameters.Add("@lastModified", SqlDbType.DateTime);
            cmdAddMyMapLine.Parameters.Add("@id", SqlDbType.Int).Direction = ParameterDirection.Output;

            cmdGetMyMapLineByID = new SqlCommand();
            cmdGetMyMapLineByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapLineByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapLineByID.CommandText = "getMyMapLineByID";
            cmdGetMyMapLineByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapLineByID.Parameters.Add("@userId", SqlDbType.Int);

            // The Size arguments cap what is sent: @name at 50 and @description at 250 characters,
            // so longer text passed to UpdateMyMapLine is cut to those lengths before it reaches
            // the procedure.
            cmdUpdateMyMapLine = new SqlCommand();
            cmdUpdateMyMapLine.Connection = new SqlConnection(ConnectionString2);
            cmdUpdateMyMapLine.CommandType = System.Data.CommandType.StoredProcedure;
            cmdUpdateMyMapLine.CommandText = "updateMyMapLine";
            cmdUpdateMyMapLine.Parameters.Add("@id", SqlDbType.Int);
            cmdUpdateMyMapLine.Parameters.Add("@userId", SqlDbType.Int);
            cmdUpdateMyMapLine.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdUpdateMyMapLine.Parameters.Add("@name", SqlDbType.NVarChar, 50);
            cmdUpdateMyMapLine.Parameters.Add("@description", SqlDbType.NVarChar, 250);
            cmdUpdateMyMapLine.Parameters.Add("@lastModified", SqlDbType.DateTime);

            cmdDeleteMyMapLine = new SqlCommand();
            cmdDeleteMyMapLine.Connection = new SqlConnection(ConnectionString2);
            cmdDeleteMyMapLine.CommandType = System.Data.CommandType.StoredProcedure;
            cmdDeleteMyMapLine.CommandText = "deleteMyMapLine";
            cmdDeleteMyMapLine.Parameters.Add("@id", SqlDbType.Int);
            cmdDeleteMyMapLine.Parameters.Add("@userId", SqlDbType.Int);
            cmdDeleteMyMapLine.Parameters.Add("@lastModified", SqlDbType.DateTime);

            // View access is checked with an access key declared as Char of size 8 instead of a
            // user id, so anyone holding the map id and key can call it.
            cmdGetMyMapViewByID = new SqlCommand();
            cmdGetMyMapViewByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapViewByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapViewByID.CommandText = "getMyMapViewByID";
            cmdGetMyMapViewByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapViewByID.Parameters.Add("@accessKey", SqlDbType.Char, 8);

            // Point and line lookups for viewers are scoped by @mapId rather than by @userId.
            cmdGetMyMapViewPointByID = new SqlCommand();
            cmdGetMyMapViewPointByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapViewPointByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapViewPointByID.CommandText = "getMyMapViewPointByID";
            cmdGetMyMapViewPointByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapViewPointByID.Parameters.Add("@mapId", SqlDbType.Int);

            cmdGetMyMapViewLineByID = new SqlCommand();
            cmdGetMyMapViewLineByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapViewLineByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapViewLineByID.CommandText = "getMyMapViewLineByID";
            cmdGetMyMapViewLineByID.Parameters.Add("@id", SqlDbType.Int);
            cmdGetMyMapViewLineByID.Parameters.Add("@mapId", SqlDbType.Int);

            // updateMyMap caps the map name at 250 characters, while line names in
            // cmdUpdateMyMapLine are capped at 50.
            cmdUpdateMyMap = new SqlCommand();
            cmdUpdateMyMap.Connection = new SqlConnection(ConnectionString2);
            cmdUpdateMyMap.CommandType = System.Data.CommandType.StoredProcedure;
            cmdUpdateMyMap.CommandText = "updateMyMap";
            cmdUpdateMyMap.Parameters.Add("@id", SqlDbType.Int);
            cmdUpdateMyMap.Parameters.Add("@userId", SqlDbType.Int);
            cmdUpdateMyMap.Parameters.Add("@userEmail", SqlDbType.VarChar, 50);
            cmdUpdateMyMap.Parameters.Add("@name", SqlDbType.NVarChar, 250);
            cmdUpdateMyMap.Parameters.Add("@description", SqlDbType.NText);
            cmdUpdateMyMap.Parameters.Add("@access", SqlDbType.TinyInt);
            cmdUpdateMyMap.Parameters.Add("@lastModified", SqlDbType.DateTime);

            // The news and keyword cloud procedures each take an integer language id and return
            // rows for that language.
            cmdGetNewsForMapPanel = new SqlCommand();
            cmdGetNewsForMapPanel.Connection = new SqlConnection(ConnectionString2);
            cmdGetNewsForMapPanel.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetNewsForMapPanel.CommandText = "getNewsForMapPanel"; ;
            cmdGetNewsForMapPanel.Parameters.Add("@langId", SqlDbType.Int);

            cmdGetKeywordCloud = new SqlCommand();
            cmdGetKeywordCloud.Connection = new SqlConnection(ConnectionString2);
            cmdGetKeywordCloud.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetKeywordCloud.CommandText = "getKeywordCloud"; ;
            cmdGetKeywordCloud.Parameters.Add("@langId", SqlDbType.Int);

            cmdUpdateKeywordCloud = new SqlCommand();
            cmdUpdateKeywordCloud.Connection = new SqlConnection(ConnectionString2);
            cmdUpdateKeywordCloud.CommandType = System.Data.CommandType.StoredProcedure;
            cmdUpdateKeywordCloud.CommandText = "updateKeywordCloud"; ;
            cmdUpdateKeywordCloud.Parameters.Add("@langId", SqlDbType.Int);
            cmdUpdateKeywordCloud.Parameters.Add("@html", SqlDbType.NText);

            // getAdsPOIByGuid finds a POI and its advertising record from the POI key sent as
            // NVarChar; getAdsPOIById does the reverse lookup from an advertising record id.
            cmdGetAdsPOIByGuid = new SqlCommand();
            cmdGetAdsPOIByGuid.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsPOIByGuid.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsPOIByGuid.CommandText = "getAdsPOIByGuid";
            cmdGetAdsPOIByGuid.Parameters.Add("@poiId", SqlDbType.NVarChar);

            cmdGetAdsPOIById = new SqlCommand();
            cmdGetAdsPOIById.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsPOIById.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsPOIById.CommandText = "getAdsPOIById";
            cmdGetAdsPOIById.Parameters.Add("@adsId", SqlDbType.Int);

            // updateAdsDetails: @id is InputOutput, so the value passed in is sent and the
            // procedure's value replaces it afterwards. The seven Bit flags that follow are each
            // filled from one slot of the types array in updateAdsDetails.
            cmdUpdateAdsDetails = new SqlCommand();
            cmdUpdateAdsDetails.Connection = new SqlConnection(ConnectionString2);
            cmdUpdateAdsDetails.CommandType = System.Data.CommandType.StoredProcedure;
            cmdUpdateAdsDetails.CommandText = "updateAdsDetails";
            cmdUpdateAdsDetails.Parameters.Add("@id", SqlDbType.Int).Direction = ParameterDirection.InputOutput;
            cmdUpdateAdsDetails.Parameters.Add("@poiId", SqlDbType.NVarChar);
            cmdUpdateAdsDetails.Parameters.Add("@clientName", SqlDbType.NVarChar, 50);
            cmdUpdateAdsDetails.Parameters.Add("@clientContacts", SqlDbType.NVarChar, 1000);
            cmdUpdateAdsDetails.Parameters.Add("@note", SqlDbType.NText);
            cmdUpdateAdsDetails.Parameters.Add("@searchUpType", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@leftPanelBannerType", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@keywordCloud", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@catalogDesc", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@catalogFlag", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@catalogType", SqlDbType.Bit);
            cmdUpdateAdsDetails.Parameters.Add("@textLinkType", SqlDbType.Bit);

            cmdGetAdsDetails = new SqlCommand();
            cmdGetAdsDetails.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsDetails.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsDetails.CommandText = "getAdsDetails";
            cmdGetAdsDetails.Parameters.Add("@id", SqlDbType.Int);

            // The search-up, catalog description and catalog flag procedures take no parameters
            // and return every matching advertising row.
            cmdGetAdsSearchUp = new SqlCommand();
            cmdGetAdsSearchUp.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsSearchUp.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsSearchUp.CommandText = "getAdsSearchUp";

            cmdGetAdsCatalogDesc = new SqlCommand();
            cmdGetAdsCatalogDesc.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsCatalogDesc.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsCatalogDesc.CommandText = "getAdsCatalogDesc";

            cmdGetAdsCatalogFlag = new SqlCommand();
            cmdGetAdsCatalogFlag.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsCatalogFlag.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsCatalogFlag.CommandText = "getAdsCatalogFlag";

            // @fileContent (VarBinary) and @fileType (VarChar) are declared without a size, so
            // SqlClient infers the size from each value it is given.
            cmdAddAdsFile = new SqlCommand();
            cmdAddAdsFile.Connection = new SqlConnection(ConnectionString2);
            cmdAddAdsFile.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddAdsFile.CommandText = "addAdsFile";
            cmdAddAdsFile.Parameters.Add("@adsId", SqlDbType.Int);
            cmdAddAdsFile.Parameters.Add("@adsType", SqlDbType.Int);
            cmdAddAdsFile.Parameters.Add("@fileContent", SqlDbType.VarBinary);
            cmdAddAdsFile.Parameters.Add("@fileType", SqlDbType.VarChar);

            cmdGetAdsFile = new SqlCommand();
            cmdGetAdsFile.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsFile.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsFile.CommandText = "getAdsFile";
            cmdGetAdsFile.Parameters.Add("@adsId", SqlDbType.Int);
            cmdGetAdsFile.Parameters.Add("@adsType", SqlDbType.Int);

            // addAdsCatalogType takes a single NVarChar @data; how that text maps onto catalogs is
            // up to the procedure.
            cmdAddAdsCatalogType = new SqlCommand();
            cmdAddAdsCatalogType.Connection = new SqlConnection(ConnectionString2);
            cmdAddAdsCatalogType.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddAdsCatalogType.CommandText = "addAdsCatalogType";
            cmdAddAdsCatalogType.Parameters.Add("@adsId", SqlDbType.Int);
            cmdAddAdsCatalogType.Parameters.Add("@data", SqlDbType.NVarChar);

            cmdGetAdsCatalogTypeById = new SqlCommand();
            cmdGetAdsCatalogTypeById.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsCatalogTypeById.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsCatalogTypeById.CommandText = "getAdsCatalogTypeById";
            cmdGetAdsCatalogTypeById.Parameters.Add("@adsId", SqlDbType.Int);

            // getAdsCatalogType returns catalog_id and poi_id rows that getAdsCatalogType() groups
            // by catalog.
            cmdGetAdsCatalogType = new SqlCommand();
            cmdGetAdsCatalogType.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsCatalogType.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsCatalogType.CommandText = "getAdsCatalogType";

            // Export reads a map by id alone, with neither a user id nor an access key.
            cmdGetMyMapExportByID = new SqlCommand();
            cmdGetMyMapExportByID.Connection = new SqlConnection(ConnectionString2);
            cmdGetMyMapExportByID.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetMyMapExportByID.CommandText = "getMyMapExportByID";
            cmdGetMyMapExportByID.Parameters.Add("@id", SqlDbType.Int);

            // The procedure name is addAdsTextLinkType. The six Bit flags say on which tabs the
            // link shows, and the same six names act as filters in cmdGetAdsTextLink and
            // cmdGetAdsBanner.
            cmdAddAdsTextLink = new SqlCommand();
            cmdAddAdsTextLink.Connection = new SqlConnection(ConnectionString2);
            cmdAddAdsTextLink.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddAdsTextLink.CommandText = "addAdsTextLinkType";
            cmdAddAdsTextLink.Parameters.Add("@adsId", SqlDbType.Int);
            cmdAddAdsTextLink.Parameters.Add("@linkHref", SqlDbType.NVarChar);
            cmdAddAdsTextLink.Parameters.Add("@linkText", SqlDbType.NVarChar);
            cmdAddAdsTextLink.Parameters.Add("@extraText", SqlDbType.NVarChar);
            cmdAddAdsTextLink.Parameters.Add("@catalogTab", SqlDbType.Bit);
            cmdAddAdsTextLink.Parameters.Add("@mainTab", SqlDbType.Bit);
            cmdAddAdsTextLink.Parameters.Add("@myMapsTab", SqlDbType.Bit);
            cmdAddAdsTextLink.Parameters.Add("@routesTab", SqlDbType.Bit);
            cmdAddAdsTextLink.Parameters.Add("@selectedObjsTab", SqlDbType.Bit);
            cmdAddAdsTextLink.Parameters.Add("@busTab", SqlDbType.Bit);

            cmdGetAdsTextLinkById = new SqlCommand();
            cmdGetAdsTextLinkById.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsTextLinkById.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsTextLinkById.CommandText = "getAdsTextLinkTypeById";
            cmdGetAdsTextLinkById.Parameters.Add("@adsId", SqlDbType.Int);

            cmdGetAdsTextLink = new SqlCommand();
            cmdGetAdsTextLink.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsTextLink.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsTextLink.CommandText = "getAdsTextLinkType";
            cmdGetAdsTextLink.Parameters.Add("@catalogTab", SqlDbType.Bit);
            cmdGetAdsTextLink.Parameters.Add("@mainTab", SqlDbType.Bit);
            cmdGetAdsTextLink.Parameters.Add("@myMapsTab", SqlDbType.Bit);
            cmdGetAdsTextLink.Parameters.Add("@routesTab", SqlDbType.Bit);
            cmdGetAdsTextLink.Parameters.Add("@selectedObjsTab", SqlDbType.Bit);
            cmdGetAdsTextLink.Parameters.Add("@busTab", SqlDbType.Bit);

            cmdAddAdsBanner = new SqlCommand();
            cmdAddAdsBanner.Connection = new SqlConnection(ConnectionString2);
            cmdAddAdsBanner.CommandType = System.Data.CommandType.StoredProcedure;
            cmdAddAdsBanner.CommandText = "addAdsBanner";
            cmdAddAdsBanner.Parameters.Add("@adsId", SqlDbType.Int);
            // The banner link is VarChar capped at 1500 characters by its declared size.
            cmdAddAdsBanner.Parameters.Add("@bannerLink", SqlDbType.VarChar, 1500);
            cmdAddAdsBanner.Parameters.Add("@height", SqlDbType.Int);
            cmdAddAdsBanner.Parameters.Add("@width", SqlDbType.Int);
            cmdAddAdsBanner.Parameters.Add("@catalogTab", SqlDbType.Bit);
            cmdAddAdsBanner.Parameters.Add("@mainTab", SqlDbType.Bit);
            cmdAddAdsBanner.Parameters.Add("@myMapsTab", SqlDbType.Bit);
            cmdAddAdsBanner.Parameters.Add("@routesTab", SqlDbType.Bit);
            cmdAddAdsBanner.Parameters.Add("@selectedObjsTab", SqlDbType.Bit);
            cmdAddAdsBanner.Parameters.Add("@busTab", SqlDbType.Bit);

            cmdGetAdsBannerById = new SqlCommand();
            cmdGetAdsBannerById.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsBannerById.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsBannerById.CommandText = "getAdsBannerById";
            cmdGetAdsBannerById.Parameters.Add("@adsId", SqlDbType.Int);

            cmdGetAdsBanner = new SqlCommand();
            cmdGetAdsBanner.Connection = new SqlConnection(ConnectionString2);
            cmdGetAdsBanner.CommandType = System.Data.CommandType.StoredProcedure;
            cmdGetAdsBanner.CommandText = "getAdsBanner";
            cmdGetAdsBanner.Parameters.Add("@catalogTab", SqlDbType.Bit);
            cmdGetAdsBanner.Parameters.Add("@mainTab", SqlDbType.Bit);
            cmdGetAdsBanner.Parameters.Add("@myMapsTab", SqlDbType.Bit);
            cmdGetAdsBanner.Parameters.Add("@routesTab", SqlDbType.Bit);
            cmdGetAdsBanner.Parameters.Add("@selectedObjsTab", SqlDbType.Bit);
            cmdGetAdsBanner.Parameters.Add("@busTab", SqlDbType.Bit);

            // deleteAds removes an advertising record by @adsId; deleteAds reports success on a
            // positive row count.
            cmdDeleteAds = new SqlCommand();
            cmdDeleteAds.Connection = new SqlConnection(ConnectionString2);
            cmdDeleteAds.CommandType = System.Data.CommandType.StoredProcedure;
            cmdDeleteAds.CommandText = "deleteAds";
            cmdDeleteAds.Parameters.Add("@adsId", SqlDbType.Int);
        }
        #endregion

        #region Private service methods
        /// <summary>
        /// Adds an input parameter with only a name and a type; its Value stays null until a method
        /// sets it. SqlClient treats an input parameter whose Value is null as not supplied, so
        /// every parameter has to be filled before execution, with DBNull.Value where SQL NULL is
        /// meant.
        /// </summary>
        protected void hAddParam(SqlCommand cmd, string ParameterName, SqlDbType SqlType)
        {
            SqlParameter cvParam = new SqlParameter();
            cvParam.ParameterName = ParameterName;
            cvParam.SqlDbType = SqlType;
            cmd.Parameters.Add(cvParam);
        }
        /// <summary>
        /// Same as the three-argument overload, with an explicit direction for Output or
        /// InputOutput parameters whose Value is read back after execution.
        /// </summary>
        protected void hAddParam(SqlCommand cmd, string ParameterName, SqlDbType SqlType, ParameterDirection direction)
        {
            SqlParameter cvParam = new SqlParameter();
            cvParam.ParameterName = ParameterName;
            cvParam.SqlDbType = SqlType;
            cvParam.Direction = direction;
            cmd.Parameters.Add(cvParam);
        }

        #endregion

        #region Main app-specific methods

        /// <summary>
        /// Gets all buildings from datasource.
        /// </summary>
        public override List<Building> GetAllBuildings()
        {
            // Filled row by row while the reader is open and returned after the lock is released.
            List<Building> result = new List<Building>();

            // A TransverseMercator projection built from sAzerbaijanParameters for each call; its
            // GlobilizePoint converts each stored point before the pixel projection.
            Projection.Projection p = new Projection.TransverseMercator(Projection.TMProjectionParameters.sAzerbaijanParameters());

            lock (cmdBuildingIcons)
            {
                // The box 0..int.MaxValue on both axes with scale 1024 selects every placement
                // with non-negative coordinates whose scale range contains 1024. Parameters are
                // set by index, which matches the order they were added in the constructor.
                cmdBuildingIcons.Parameters[0].Value = 0;
                cmdBuildingIcons.Parameters[1].Value = int.MaxValue;
                cmdBuildingIcons.Parameters[2].Value = 0;
                cmdBuildingIcons.Parameters[3].Value = int.MaxValue;
                cmdBuildingIcons.Parameters[4].Value = 1024;

                // Opened only when not already open; the finally below closes the reader but not
                // the connection, so the connection stays open between calls and the state check
                // lets the next call reuse it. The lock keeps two callers from running readers on
                // it at once.
                if (cmdBuildingIcons.Connection.State != ConnectionState.Open) cmdBuildingIcons.Connection.Open();
                SqlDataReader sqlReader = cmdBuildingIcons.ExecuteReader();
                try
                {
                    while (sqlReader.Read())
                    {
                        // Stored coordinates are integers scaled by 1024; dividing as double
                        // restores the fraction, e.g. 2049024 gives 2001.0 and 2049536 gives
                        // 2001.5.
                        double x1024 = Convert.ToDouble(sqlReader[0] == null ? 0 : Convert.ToInt32(sqlReader[0])) / 1024;
                        double y1024 = Convert.ToDouble(sqlReader[0] == null ? 0 : Convert.ToInt32(sqlReader[1])) / 1024;
                        PointD pt = new PointD(x1024, y1024);

                        // GlobilizePoint returns a new point, which replaces pt before it is
                        // projected.
                        pt = p.GlobilizePoint(pt);

                        int x = 0, y = 0;
                        // Project_Spherical_Mercator_Degree_To_Pixel writes the integer x and y
                        // through its ref arguments, with 18 as its last argument.
                        TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref pt.X, ref pt.Y, ref x, ref y, 18);

                        // Columns 2 and 3 are SizeX and SizeY; column 4 is the icon image, cast
                        // directly to byte[].
                        result.Add(new Building(x, y,
                            sqlReader[2] == null ? 0 : Convert.ToInt32(sqlReader[2]),
                            sqlReader[3] == null ? 0 : Convert.ToInt32(sqlReader[3]),
                            (byte[])sqlReader[4]));
                    }
                }
                finally
                {
                    sqlReader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Buildings compare function.
        /// </summary>
        private int CompareBuildingsY(Support.bll.gobjects.Building B1, Support.bll.gobjects.Building B2)
        {
            // Returns B2.Y minus B1.Y, so a sort with this comparer orders buildings by descending
            // Y: comparing a building at Y 3 with one at Y 8 gives 5, which puts the Y 8 building
            // first.
            return (-B1.Y + B2.Y);
        }

        /// <summary>
        /// Get picture content as bytes.
        /// </summary>
        public override byte[] GetPictureBytes(Guid PID, string PType)
        {
            byte[] result;

            // Open sits outside the try, so a failed open skips the finally, which is fine because
            // there is then nothing to close. When no row matches, ExecuteScalar returns null and
            // the cast yields null.
            lock (cmdGetPictureBytes)
            {
                cmdGetPictureBytes.Parameters["@PID"].Value = PID;
                cmdGetPictureBytes.Parameters["@PType"].Value = PType;
                cmdGetPictureBytes.Connection.Open();
                try
                {
                    result = (byte[])cmdGetPictureBytes.ExecuteScalar();
                }
                finally
                {
                    cmdGetPictureBytes.Connection.Close();
                }
            }
            return result;
        }

        public override byte[] GetPOIPictureBytes(int ID) 
        { 
            byte[] result = null;
            
            lock (cmdGetPOIPictureBytes) 
            { 
                // The shared command searches a box, so the picture with this id (one of
                // GetPOIPictureIds) is read by its own command on the same connection.
                SqlCommand cmdGetPOIPictureByID = new SqlCommand("select [Picture] from [PoiPicture] where [ID] = @ID_POI", cmdGetPOIPictureBytes.Connection);
                // A new command per call, with the picture id as its only parameter.
                hAddParam(cmdGetPOIPictureByID, "@ID_POI", SqlDbType.Int);
                cmdGetPOIPictureByID.Parameters["@ID_POI"].Value = ID; 
                // Opening the shared command's connection opens the local command's too, since it
                // is the same object; the lock on cmdGetPOIPictureBytes keeps the box search from
                // using it meanwhile. No picture with this id gives null.
                cmdGetPOIPictureBytes.Connection.Open();
                try
                {
                    result = (byte[])cmdGetPOIPictureByID.ExecuteScalar();
                }
                finally
                {
                    cmdGetPOIPictureBytes.Connection.Close();
                }
            } 
            
            return result; 
        }

        public override byte[] GetPOIPictureBytes(double x, double y)
        {
            // Half-width of the search box, in the same units as the stored X and Y.
            const double EQUALITY_DELIMITER = 0.00002;
            byte[] result = null;
            // delta1 first holds the half-width used for the box, then is reused for each row's X
            // difference; delta2 holds the Y difference.
            double delta1 = EQUALITY_DELIMITER, delta2;
            // deltaDist tracks the best squared distance so far; starting at double.MaxValue makes
            // the first row the initial best.
            double deltaDist = double.MaxValue, currentDist;
            lock (cmdGetPOIPictureBytes)
            {
                cmdGetPOIPictureBytes.Parameters["@X_MIN"].Value = x - delta1;
                cmdGetPOIPictureBytes.Parameters["@X_MAX"].Value = x + delta1;

                cmdGetPOIPictureBytes.Parameters["@Y_MIN"].Value = y - delta1;
                cmdGetPOIPictureBytes.Parameters["@Y_MAX"].Value = y + delta1;
                cmdGetPOIPictureBytes.Connection.Open();
                try
                {
                    // The reader is not closed explicitly; closing the connection in the finally
                    // ends it.
                    SqlDataReader r = cmdGetPOIPictureBytes.ExecuteReader();

                    while (r.Read())
                    {
                        delta1 = x - (double)r["X"];
                        delta2 = y - (double)r["Y"];

                        // Squared distance is enough for comparing rows, so no square root is
                        // taken. Example: rows offset by (0.00001, 0) and (0.00001, 0.00001) score
                        // 1e-10 and 2e-10, so the first row's picture wins.
                        currentDist = delta1 * delta1 + delta2 * delta2;

                        // The strict comparison keeps the earlier row when two rows are equally
                        // close; with no rows inside the box the result stays null.
                        if (deltaDist > currentDist)
                        {
                            result = (byte[])r["Picture"];
                            deltaDist = currentDist;
                        }
                    }
                }
                finally
                {
                    cmdGetPOIPictureBytes.Connection.Close();
                }
            }
            return result;
        }

        public override Byte[] GetPOIThumbnailBytes(string idPOI)
        {
            Byte[] result = null;

            lock (cmdGetPOIThumbnailBytes)
            {
                cmdGetPOIThumbnailBytes.Parameters["@idPOI"].Value = idPOI;

                try
                {
                    // Open is inside the try, so if it fails the finally still calls Close, which
                    // does nothing on a connection that never opened. With no matching row,
                    // ExecuteScalar returns null and so does this method.
                    cmdGetPOIThumbnailBytes.Connection.Open();
                    result = (Byte[])cmdGetPOIThumbnailBytes.ExecuteScalar();
                }
                finally
                {
                    cmdGetPOIThumbnailBytes.Connection.Close();
                }
            }

            return result;
        }

        public override int[] GetPOIPictureIds(string poi_geoID)
        {
            List<int> result = new List<int>();

            lock(cmdGetPOIPictureIDs)
            {
                cmdGetPOIPictureIDs.Parameters["@poiId"].Value = poi_geoID;

                try
                {
                    cmdGetPOIPictureIDs.Connection.Open();
                    SqlDataReader reader = cmdGetPOIPictureIDs.ExecuteReader();

                    while(reader.Read())
                    {
                        // The unboxing cast to int requires [PoiPicture].[ID] to be an int column.
                        result.Add((int)reader["ID"]);
                    }

                    // Returning from inside the try still runs the finally, so the connection
                    // closes before the caller gets the array.
                    return result.ToArray();
                }
                catch(Exception)
                {
                    // Any exception, including a failed open, yields null instead of propagating,
                    // so callers can tell a failure (null) from a POI without pictures (empty
                    // array).
                    return null;
                }
                finally
                {
                    cmdGetPOIPictureIDs.Connection.Close();
                }

            }
        }

        public override int GetReportIPCount(string ip)
        {
            int result = 0;

            lock (cmdGetIPCount)
            {
                try
                {
                    cmdGetIPCount.Parameters["@ip"].Value = ip;
                    cmdGetIPCount.Connection.Open();
                    // COUNT(*) comes back as int, which the unboxing cast matches; an address
                    // never seen gives 0.
                    result = (int)cmdGetIPCount.ExecuteScalar();
                }
                finally
                {
                    cmdGetIPCount.Connection.Close();
                }
            }
            return result;
        }
        public override bool AddProblemReport(string ip, string msg, double x, double y, DateTime dt)
        {
            int rv;

            lock (cmdAddReport)
            {
                try
                {
                    cmdAddReport.Parameters["@ip"].Value = ip;
                    cmdAddReport.Parameters["@x"].Value = x;
                    cmdAddReport.Parameters["@y"].Value = y;
                    cmdAddReport.Parameters["@message"].Value = msg;
                    // dt is stored as supplied; the method does not stamp its own time.
                    cmdAddReport.Parameters["@date"].Value = dt;
                    cmdAddReport.Connection.Open();
                    rv = cmdAddReport.ExecuteNonQuery();
                }
                finally
                {
                    cmdAddReport.Connection.Close();
                }
            }
            // The batch inserts two rows (report plus IP log), so success is any positive count.
            if (rv <= 0)
            {
                return false;
            }
            return true;
        }
        public override bool GetProblemReportByID(int id, out string ip, out string msg, out double x, out double y, out DateTime dt)
        {
            lock (cmdGetReportByID)
            {
                try
                {
                    cmdGetReportByID.Parameters["@id"].Value = id;
                    cmdGetReportByID.Connection.Open();
                    SqlDataReader r = cmdGetReportByID.ExecuteReader();

                    // The loop returns on its first row, so at most one report is read; if the id
                    // is absent, control falls through to the defaults below.
                    while (r.Read())
                    {
                        ip = r["ip"].ToString();
                        msg = r["message"].ToString();
                        // x and y are unboxed as double, matching the Float columns the report was
                        // inserted with.
                        x = (double)r["x"];
                        y = (double)r["y"];
                        dt = (DateTime)r["date"];
                        return true;
                    }
                }
                finally
                {
                    cmdGetReportByID.Connection.Close();
                }
            }
            // Defaults for a missing report; dt gets the current time only because out parameters
            // need a value, and the false return, not dt, marks the miss.
            ip = null; msg = null; x = 0; y = 0; dt = DateTime.Now;
            return false;
        }
        public override bool AddNewPOI(string name, string description, string address, string contactInfo)
        {
            int rv;
            lock (cmdAddNewPOI)
            {
                try
                {
                    cmdAddNewPOI.Parameters["@FirmName"].Value = name;
                    cmdAddNewPOI.Parameters["@KratkoeOpisanie"].Value = description;
                    cmdAddNewPOI.Parameters["@Street"].Value = address;
                    cmdAddNewPOI.Parameters["@KontaktnoeLico"].Value = contactInfo;

                    cmdAddNewPOI.Connection.Open();
                    rv = cmdAddNewPOI.ExecuteNonQuery();
                }
                finally
                {
                    cmdAddNewPOI.Connection.Close();
                }
            }
            // The batch has a single INSERT, so exactly one affected row counts as success and any
            // other count returns false.
            if (rv != 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as the address-only overload, with X and Y stored as Float so the submission keeps
        /// its map position.
        /// </summary>
        public override bool AddNewPOI(double x, double y, string name, string description, string address, string contactInfo)
        {
            int rv;
            lock (cmdAddNewPOIXY)
            {
                try
                {
                    cmdAddNewPOIXY.Parameters["@X"].Value = x;
                    cmdAddNewPOIXY.Parameters["@Y"].Value = y;

                    cmdAddNewPOIXY.Parameters["@FirmName"].Value = name;
                    cmdAddNewPOIXY.Parameters["@KratkoeOpisanie"].Value = description;
                    cmdAddNewPOIXY.Parameters["@Street"].Value = address;
                    cmdAddNewPOIXY.Parameters["@KontaktnoeLico"].Value = contactInfo;

                    cmdAddNewPOIXY.Connection.Open();
                    rv = cmdAddNewPOIXY.ExecuteNonQuery();
                }
                finally
                {
                    cmdAddNewPOIXY.Connection.Close();
                }
            }
            if (rv != 1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns nothing; a database error surfaces as an exception, and the finally still closes
        /// the connection.
        /// </summary>
        public override void LogPOIView(Guid id, string ip, DateTime dt)
        {
            lock (cmdLogPOIView)
            {
                try
                {
                    cmdLogPOIView.Parameters["@id_geopoi"].Value = id;
                    cmdLogPOIView.Parameters["@ip"].Value = ip;
                    cmdLogPOIView.Parameters["@date"].Value = dt;

                    cmdLogPOIView.Connection.Open();
                    cmdLogPOIView.ExecuteNonQuery();
                }
                finally
                {
                    cmdLogPOIView.Connection.Close();
                }
            }
        }
        public override bool AddFeedback(int id, string ip, string name, string email, string msg, DateTime dt)
        {
            int rv;

            lock (cmdAddFeedback)
            {
                try
                {
                    // The id goes into [UserID]; email fills two columns as set up in the
                    // constructor.
                    cmdAddFeedback.Parameters["@userid"].Value = id;
                    cmdAddFeedback.Parameters["@ip"].Value = ip;
                    cmdAddFeedback.Parameters["@name"].Value = name;
                    cmdAddFeedback.Parameters["@email"].Value = email;
                    cmdAddFeedback.Parameters["@msg"].Value = msg;
                    cmdAddFeedback.Parameters["@date"].Value = dt;
                    cmdAddFeedback.Connection.Open();
                    rv = cmdAddFeedback.ExecuteNonQuery();
                }
                finally
                {
                    cmdAddFeedback.Connection.Close();
                }
            }
            // Both INSERTs normally succeed, giving 2 affected rows; any positive count is treated
            // as success.
            if (rv <= 0)
            {
                return false;
            }
            return true;
        }
        public override int AddNewMyMap(int userId, string userEmail, string name, string dsc, int access, DateTime lastModified)
        {
            int rv = -1;
            lock (cmdAddNewMyMap)
            {
                try
                {
                    cmdAddNewMyMap.Parameters["@userId"].Value = userId;
                    cmdAddNewMyMap.Parameters["@userEmail"].Value = userEmail;
                    cmdAddNewMyMap.Parameters["@name"].Value = name;
                    cmdAddNewMyMap.Parameters["@description"].Value = dsc;
                    cmdAddNewMyMap.Parameters["@access"].Value = access;
                    cmdAddNewMyMap.Parameters["@lastModified"].Value = lastModified;
                    cmdAddNewMyMap.Connection.Open();
                    // After execution the Output @id holds the new map's key; reading it through
                    // ToString and int.Parse accepts whatever boxed numeric type the provider
                    // returns.
                    cmdAddNewMyMap.ExecuteNonQuery();
                    rv = int.Parse(cmdAddNewMyMap.Parameters["@id"].Value.ToString());
                }
                finally
                {
                    cmdAddNewMyMap.Connection.Close();
                }
            }
            return rv;
        }
        public override bool GetMyMapByID(int ID, int userId, out string name, out string dsc, out int access, out string accessKey, out DateTime lastModified,
            out List<int> pointIDs, out List<int> pointIcons, out List<double> pointXs, out List<double> pointYs, out List<string> pointNames,
            out List<int> lineIDs, out List<string> lineNames, out List<Point[]> lineNodes)
        {
            // lineId is the id of the line being collected, starting at 0; tempLineId holds the
            // current row's id.
            int lineId = 0, tempLineId = -1;
            // Stays null until the first line row, so a map without lines adds nothing to
            // lineNodes.
            List<Point> points = null;
            pointIDs = new List<int>(); pointIcons = new List<int>(); pointNames = new List<string>(); pointXs = new List<double>(); pointYs = new List<double>();
            lineIDs = new List<int>(); lineNames = new List<string>(); lineNodes = new List<Point[]>();
            // Defaults returned when the header row is missing; access -1 marks that no map was
            // read.
            name = string.Empty; dsc = string.Empty; accessKey = string.Empty; lastModified = DateTime.Now; access = -1;
            lock (cmdGetMyMapByID)
            {
                try
                {
                    cmdGetMyMapByID.Parameters["@userId"].Value = userId;
                    cmdGetMyMapByID.Parameters["@id"].Value = ID;
                    cmdGetMyMapByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapByID.ExecuteReader();
                    // An empty first result set means no map was returned for this id and user;
                    // the lists stay empty and the method returns false.
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        dsc = r["description"].ToString();
                        access = int.Parse(r["access"].ToString());
                        accessKey = r["accessKey"].ToString();
                        lastModified = (DateTime)r["lastModified"];
                        // Moves to the second result set, the map's points, one row per point.
                        r.NextResult();
                        while (r.Read())
                        {
                            pointIDs.Add((int)r["id"]);
                            pointIcons.Add((int)r["icon"]);
                            pointXs.Add((double)r["x"]);
                            pointYs.Add((double)r["y"]);
                            pointNames.Add(r["name"].ToString());
                        }
                        r.NextResult();
                        // Line rows arrive one node per row, and consecutive rows with the same id
                        // form one line. Example: rows (7,a), (7,b), (9,c) give lineIDs [7, 9] and
                        // lineNodes [[a, b], [c]]; rows of one line separated by another line
                        // would split it into two entries.
                        while (r.Read())
                        {
                            tempLineId = (int)r["id"];
                            if (tempLineId != lineId)
                            {
                                lineIDs.Add(tempLineId);
                                lineNames.Add(r["name"].ToString());
                                // The previous line's nodes are flushed before a new line starts,
                                // so lineNodes[i] stays aligned with lineIDs[i] and lineNames[i].
                                if (points != null) lineNodes.Add(points.ToArray());
                                points = new List<Point>();
                                // Line nodes are read as int into System.Drawing.Point, while map
                                // points are read as double.
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                                lineId = tempLineId;
                            }
                            else
                            {
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                            }
                        }
                        // The last line has no following id change to flush it, so it is added
                        // here.
                        if (points != null) lineNodes.Add(points.ToArray());
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool DeleteMyMapByID(int id, int userId)
        {
            int rv;

            lock (cmdDeleteMyMypByID)
            {
                try
                {
                    cmdDeleteMyMypByID.Parameters["@id"].Value = id;
                    cmdDeleteMyMypByID.Parameters["@userId"].Value = userId;
                    cmdDeleteMyMypByID.Connection.Open();
                    // ExecuteNonQuery on a stored procedure returns the rows affected by its
                    // statements, or -1 when the procedure sets NOCOUNT ON; this method and the
                    // other procedure calls here treat any count that is not positive as failure.
                    rv = cmdDeleteMyMypByID.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdDeleteMyMypByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool GetMyMaps(int userId, out List<int> ids, out List<string> names, out List<byte> accesses)
        {
            ids = new List<int>();
            names = new List<string>();
            accesses = new List<byte>();
            lock (cmdGetMyMaps)
            {
                try
                {
                    cmdGetMyMaps.Parameters["@userId"].Value = userId;
                    cmdGetMyMaps.Connection.Open();
                    SqlDataReader r = cmdGetMyMaps.ExecuteReader();
                    while (r.Read())
                    {
                        // Values are parsed through ToString, so the column types only need to
                        // print as numbers.
                        ids.Add(int.Parse(r["id"].ToString()));
                        names.Add(r["name"].ToString());
                        // byte.Parse requires each access value to fit 0..255, matching the
                        // TinyInt it was written as.
                        accesses.Add(byte.Parse(r["access"].ToString()));
                    }
                    // True only when the user has at least one map; on false the out lists are
                    // still valid and empty.
                    if (ids.Count > 0) return true;
                }
                finally
                {
                    cmdGetMyMaps.Connection.Close();
                }
            }
            return false;
        }
        public override bool AddMyMapPoint(double x, double y, string name, string description, int mapId, int userId, string userEmail, DateTime lastModified, int icon, out int id)
        {
            id = -1;
            int rv;
            lock (cmdAddMyMapPoint)
            {
                try
                {
                    cmdAddMyMapPoint.Parameters["@x"].Value = x;
                    cmdAddMyMapPoint.Parameters["@y"].Value = y;
                    cmdAddMyMapPoint.Parameters["@name"].Value = name;
                    cmdAddMyMapPoint.Parameters["@description"].Value = description;
                    cmdAddMyMapPoint.Parameters["@mapId"].Value = mapId;
                    cmdAddMyMapPoint.Parameters["@userId"].Value = userId;
                    cmdAddMyMapPoint.Parameters["@userEmail"].Value = userEmail;
                    cmdAddMyMapPoint.Parameters["@lastModified"].Value = lastModified;
                    cmdAddMyMapPoint.Parameters["@icon"].Value = icon;
                    cmdAddMyMapPoint.Connection.Open();
                    rv = cmdAddMyMapPoint.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        // The Output @id is unboxed directly to int, so the procedure has to set
                        // it whenever it reports affected rows.
                        id = (int)cmdAddMyMapPoint.Parameters["@id"].Value;
                        return true;
                    }
                }
                finally
                {
                    cmdAddMyMapPoint.Connection.Close();
                }
            }
            return false;
        }
        public override bool GetMyMapPointByID(int id, int userId, out string name, out string description)
        {
            name = ""; description = "";
            lock (cmdGetMyMapPointByID)
            {
                try
                {
                    cmdGetMyMapPointByID.Parameters["@id"].Value = id;
                    cmdGetMyMapPointByID.Parameters["@userId"].Value = userId;
                    cmdGetMyMapPointByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapPointByID.ExecuteReader();
                    // Only the first row is read; a point that is missing or not owned by userId
                    // gives false with empty strings.
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        description = r["description"].ToString();
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapPointByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool DeleteMyMapPoint(int id, int userId, DateTime lastModified)
        {
            int rv;

            lock (cmdDeleteMyMapPoint)
            {
                try
                {
                    cmdDeleteMyMapPoint.Parameters["@id"].Value = id;
                    cmdDeleteMyMapPoint.Parameters["@userId"].Value = userId;
                    cmdDeleteMyMapPoint.Parameters["@lastModified"].Value = lastModified;
                    cmdDeleteMyMapPoint.Connection.Open();
                    // @lastModified is sent along with the ids; the procedure decides what it
                    // updates with it.
                    rv = cmdDeleteMyMapPoint.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdDeleteMyMapPoint.Connection.Close();
                }
            }
            return false;
        }
        public override bool UpdateMyMapPoint(int id, int userId, string userEmail, string name, string description, double x, double y, DateTime lastModified, int icon)
        {
            int rv;
            lock (cmdUpdateMyMapPoint)
            {
                try
                {
                    // Values are set in a different order than the parameters were declared; names
                    // are what bind them.
                    cmdUpdateMyMapPoint.Parameters["@id"].Value = id;
                    cmdUpdateMyMapPoint.Parameters["@icon"].Value = icon;
                    cmdUpdateMyMapPoint.Parameters["@userId"].Value = userId;
                    cmdUpdateMyMapPoint.Parameters["@userEmail"].Value = userEmail;
                    cmdUpdateMyMapPoint.Parameters["@name"].Value = name;
                    cmdUpdateMyMapPoint.Parameters["@description"].Value = description;
                    cmdUpdateMyMapPoint.Parameters["@x"].Value = x;
                    cmdUpdateMyMapPoint.Parameters["@y"].Value = y;
                    cmdUpdateMyMapPoint.Parameters["@lastModified"].Value = lastModified;
                    cmdUpdateMyMapPoint.Connection.Open();
                    rv = cmdUpdateMyMapPoint.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdUpdateMyMapPoint.Connection.Close();
                }
            }
            return false;
        }
        public override bool AddMyMapLine(string x, string y, int mapId, int userId, string userEmail, DateTime lastModified, out int id)
        {
            id = -1;
            lock (cmdAddMyMapLine)
            {
                try
                {
                    // The coordinate strings go through unchanged as VarChar without a declared
                    // size.
                    cmdAddMyMapLine.Parameters["@xs"].Value = x;
                    cmdAddMyMapLine.Parameters["@ys"].Value = y;
                    cmdAddMyMapLine.Parameters["@mapId"].Value = mapId;
                    cmdAddMyMapLine.Parameters["@userId"].Value = userId;
                    cmdAddMyMapLine.Parameters["@userEmail"].Value = userEmail;
                    cmdAddMyMapLine.Parameters["@lastModified"].Value = lastModified;
                    cmdAddMyMapLine.Connection.Open();
                    // The row count is ignored here; success is judged by the Output id being
                    // positive, so a procedure that suppresses its row counts still reports
                    // success through this method.
                    cmdAddMyMapLine.ExecuteNonQuery();
                    id = (int)cmdAddMyMapLine.Parameters["@id"].Value;
                    if (id > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdAddMyMapLine.Connection.Close();
                }
            }
            return false;
        }
        public override bool GetMyMapLineByID(int id, int userId, out string name, out string description)
        {
            name = ""; description = "";
            lock (cmdGetMyMapLineByID)
            {
                try
                {
                    cmdGetMyMapLineByID.Parameters["@id"].Value = id;
                    cmdGetMyMapLineByID.Parameters["@userId"].Value = userId;
                    cmdGetMyMapLineByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapLineByID.ExecuteReader();
                    // Only the first row is read; false leaves name and description empty.
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        description = r["description"].ToString();
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapLineByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool UpdateMyMapLine(int id, int userId, string userEmail, string name, string description, DateTime lastModified)
        {
            int rv;
            lock (cmdUpdateMyMapLine)
            {
                try
                {
                    cmdUpdateMyMapLine.Parameters["@id"].Value = id;
                    cmdUpdateMyMapLine.Parameters["@userId"].Value = userId;
                    cmdUpdateMyMapLine.Parameters["@userEmail"].Value = userEmail;
                    // Name and description are cut to 50 and 250 characters by the sizes declared
                    // in the constructor.
                    cmdUpdateMyMapLine.Parameters["@name"].Value = name;
                    cmdUpdateMyMapLine.Parameters["@description"].Value = description;
                    cmdUpdateMyMapLine.Parameters["@lastModified"].Value = lastModified;
                    cmdUpdateMyMapLine.Connection.Open();
                    rv = cmdUpdateMyMapLine.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdUpdateMyMapLine.Connection.Close();
                }
            }
            return false;
        }
        public override bool DeleteMyMapLine(int id, int userId, DateTime lastModified)
        {
            int rv;

            lock (cmdDeleteMyMapLine)
            {
                try
                {
                    cmdDeleteMyMapLine.Parameters["@id"].Value = id;
                    cmdDeleteMyMapLine.Parameters["@userId"].Value = userId;
                    cmdDeleteMyMapLine.Parameters["@lastModified"].Value = lastModified;
                    cmdDeleteMyMapLine.Connection.Open();
                    // Same success rule as the other procedure calls: a positive affected-row
                    // count.
                    rv = cmdDeleteMyMapLine.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                }
                finally
                {
                    cmdDeleteMyMapLine.Connection.Close();
                }
            }
            return false;
        }

        public override bool GetMyMapViewByID(int ID, string key,
            out int status, out string name, out string dsc, out int access, out DateTime lastModified,
            out List<int> pointIDs, out List<int> pointIcons, out List<double> pointXs, out List<double> pointYs, out List<string> pointNames,
            out List<int> lineIDs, out List<string> lineNames, out List<Point[]> lineNodes)
        {
            // Same line grouping as GetMyMapByID: consecutive rows with one id form one line.
            int lineId = 0, tempLineId = -1;
            List<Point> points = null;
            pointIDs = new List<int>(); pointIcons = new List<int>(); pointNames = new List<string>(); pointXs = new List<double>(); pointYs = new List<double>();
            lineIDs = new List<int>(); lineNames = new List<string>(); lineNodes = new List<Point[]>();
            // Defaults returned when no map has this id.
            name = string.Empty; dsc = string.Empty; lastModified = DateTime.Now; access = -1; status = 0;
            lock (cmdGetMyMapViewByID)
            {
                try
                {
                    // The key is sent as Char of size 8, as declared in the constructor.
                    cmdGetMyMapViewByID.Parameters["@accessKey"].Value = key;
                    cmdGetMyMapViewByID.Parameters["@id"].Value = ID;
                    cmdGetMyMapViewByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapViewByID.ExecuteReader();
                    if (r.Read())
                    {
                        // status 1: the viewer may see the map (public, or shared and the key is
                        // its key); 0: not. Everything is read either way, and the caller decides
                        // from status what a viewer gets.
                        status = int.Parse(r["status"].ToString());
                        name = r["name"].ToString();
                        dsc = r["description"].ToString();
                        lastModified = (DateTime)r["lastModified"];
                        access = int.Parse(r["access"].ToString());
                        r.NextResult();
                        while (r.Read())
                        {
                            pointIDs.Add((int)r["id"]);
                            pointIcons.Add((int)r["icon"]);
                            pointXs.Add((double)r["x"]);
                            pointYs.Add((double)r["y"]);
                            pointNames.Add(r["name"].ToString());
                        }
                        r.NextResult();
                        // Third result set: line nodes, grouped exactly as in GetMyMapByID so
                        // lineNodes[i] matches lineIDs[i].
                        while (r.Read())
                        {
                            tempLineId = (int)r["id"];
                            if (tempLineId != lineId)
                            {
                                lineIDs.Add(tempLineId);
                                lineNames.Add(r["name"].ToString());
                                if (points != null) lineNodes.Add(points.ToArray());
                                points = new List<Point>();
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                                lineId = tempLineId;
                            }
                            else
                            {
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                            }
                        }
                        if (points != null) lineNodes.Add(points.ToArray());
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapViewByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool GetMyMapViewPointByID(int id, int mapId, out string name, out string description)
        {
            name = ""; description = "";
            lock (cmdGetMyMapViewPointByID)
            {
                try
                {
                    // Scoped by mapId, so a viewer sees the point only if it belongs to the map
                    // they were allowed to open.
                    cmdGetMyMapViewPointByID.Parameters["@id"].Value = id;
                    cmdGetMyMapViewPointByID.Parameters["@mapId"].Value = mapId;
                    cmdGetMyMapViewPointByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapViewPointByID.ExecuteReader();
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        description = r["description"].ToString();
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapViewPointByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool GetMyMapViewLineByID(int id, int mapId, out string name, out string description)
        {
            name = ""; description = "";
            lock (cmdGetMyMapViewLineByID)
            {
                try
                {
                    // Scoped by mapId like the point lookup for viewers.
                    cmdGetMyMapViewLineByID.Parameters["@id"].Value = id;
                    cmdGetMyMapViewLineByID.Parameters["@mapId"].Value = mapId;
                    cmdGetMyMapViewLineByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapViewLineByID.ExecuteReader();
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        description = r["description"].ToString();
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapViewLineByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool UpdateMyMap(int id, int userId, string userEmail, string name, string description, int access, DateTime lastModified)
        {
            int rv;
            lock (cmdUpdateMyMap)
            {
                try
                {
                    cmdUpdateMyMap.Parameters["@id"].Value = id;
                    cmdUpdateMyMap.Parameters["@userId"].Value = userId;
                    cmdUpdateMyMap.Parameters["@userEmail"].Value = userEmail;
                    cmdUpdateMyMap.Parameters["@name"].Value = name;
                    cmdUpdateMyMap.Parameters["@description"].Value = description;
                    cmdUpdateMyMap.Parameters["@access"].Value = access;
                    cmdUpdateMyMap.Parameters["@lastModified"].Value = lastModified;
                    cmdUpdateMyMap.Connection.Open();
                    rv = cmdUpdateMyMap.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                    // The false return is inside the try, so the finally closes the connection on
                    // both outcomes.
                    return false;
                }
                finally
                {
                    cmdUpdateMyMap.Connection.Close();
                }
            }
        }
        public override bool GetNewsForMapPanel(int langId, out List<int> id, out List<string> title, out List<DateTime> date)
        {
            id = new List<int>(); title = new List<string>(); date = new List<DateTime>(); 
            lock (cmdGetNewsForMapPanel)
            {
                try
                {
                    cmdGetNewsForMapPanel.Parameters["@langId"].Value = langId;
                    cmdGetNewsForMapPanel.Connection.Open();
                    SqlDataReader r = cmdGetNewsForMapPanel.ExecuteReader();
                    while (r.Read())
                    {
                        // The id is parsed from its string form, which accepts any integer column
                        // type.
                        id.Add(int.Parse(r["ID"].ToString()));
                        title.Add(r["newsTitle"].ToString());
                        // The date is turned into a string and parsed back, both under the current
                        // culture, so the round trip yields the same DateTime.
                        date.Add(DateTime.Parse(r["Publish_Date"].ToString()));
                    }
                    // True whenever the procedure runs, even with no news for the language; the
                    // lists are then empty.
                    return true;
                }
                finally
                {
                    cmdGetNewsForMapPanel.Connection.Close();
                }
            }
        }
        public override bool GetKeywordCloud(int langId, out string html)
        {
            html = string.Empty;            
            lock (cmdGetKeywordCloud)
            {
                try
                {
                    cmdGetKeywordCloud.Parameters["@langId"].Value = langId;
                    cmdGetKeywordCloud.Connection.Open();
                    SqlDataReader r = cmdGetKeywordCloud.ExecuteReader();
                    // Only the first row's html is used; no row gives false with an empty html.
                    if (r.Read())
                    {
                        html = r["html"].ToString();
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetKeywordCloud.Connection.Close();
                }
            }
        }
        public override bool UpdateKeywordCloud(int langId, string html)
        {
            int rv;
            lock (cmdUpdateKeywordCloud)
            {
                try
                {
                    cmdUpdateKeywordCloud.Parameters["@langId"].Value = langId;
                    cmdUpdateKeywordCloud.Parameters["@html"].Value = html;
                    cmdUpdateKeywordCloud.Connection.Open();
                    rv = cmdUpdateKeywordCloud.ExecuteNonQuery();
                    // A positive affected-row count means the stored cloud was written.
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdUpdateKeywordCloud.Connection.Close();
                }
            }
        }

        public override bool getAdsPOIByGuid(string poiId, out string name, out string address, out string phone, out string email, out int id)
        {
            name = string.Empty;
            address = string.Empty;
            phone = string.Empty;
            email = string.Empty;
            id = -1;
            lock (cmdGetAdsPOIByGuid)
            {
                try
                {
                    cmdGetAdsPOIByGuid.Parameters["@poiId"].Value = poiId;
                    cmdGetAdsPOIByGuid.Connection.Open();
                    SqlDataReader r = cmdGetAdsPOIByGuid.ExecuteReader();
                    if (r.Read())
                    {
                        // A NULL id becomes -1, so a row whose id is NULL still returns true, with
                        // -1 as its id.
                        id = r["id"] == DBNull.Value ? -1 : int.Parse(r["id"].ToString());
                        // Six address parts are joined in a fixed order with ", "; DBNull values
                        // format as empty text. Example: Postal "1000", Street "Main", House "5"
                        // and the rest NULL give "1000, , , , Main, 5".
                        address = string.Format("{0}, {1}, {2}, {3}, {4}, {5}", r["Postal"], r["Countrydistrict"], r["Settlementdistrict"], r["Settlement"], r["Street"], r["House"]);
                        name = r["Name"].ToString();
                        phone = r["Phone"].ToString();
                        email = r["Email"].ToString();
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetAdsPOIByGuid.Connection.Close();
                }
            }
        }

        public override bool getAdsPOIById(int adsId, out string name, out string address, out string phone, out string email, out string poiId)
        {
            poiId = string.Empty;
            name = string.Empty;
            address = string.Empty;
            phone = string.Empty;
            email = string.Empty;
            lock (cmdGetAdsPOIById)
            {
                try
                {
                    cmdGetAdsPOIById.Parameters["@adsId"].Value = adsId;
                    cmdGetAdsPOIById.Connection.Open();
                    SqlDataReader r = cmdGetAdsPOIById.ExecuteReader();
                    if (r.Read())
                    {
                        // The POI key comes back as a string from the idPoi column.
                        poiId = r["idPoi"].ToString();
                        address = string.Format("{0}, {1}, {2}, {3}, {4}, {5}", r["Postal"], r["Countrydistrict"], r["Settlementdistrict"], r["Settlement"], r["Street"], r["House"]);
                        name = r["Name"].ToString();
                        phone = r["Phone"].ToString();
                        email = r["Email"].ToString();
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetAdsPOIById.Connection.Close();
                }
            }
        }
        public override bool getAdsDetails(int id, out string clientName, out string clientContacts, out string note, out bool[] types)
        {
            clientName = string.Empty;
            clientContacts = string.Empty;
            note = string.Empty;
            // Ten slots indexed by the ads_type value of each row; an ads_type outside 0..9 throws
            // IndexOutOfRangeException.
            types = new bool[10];
            lock (cmdGetAdsDetails)
            {
                try
                {
                    cmdGetAdsDetails.Parameters["@id"].Value = id;
                    cmdGetAdsDetails.Connection.Open();
                    SqlDataReader r = cmdGetAdsDetails.ExecuteReader();
                    if (r.Read())
                    {
                        clientName = r["client_name"].ToString();
                        clientContacts = r["client_contacts"].ToString();
                        note = r["note"].ToString();
                    }
                    // The second result set, one row per active type, is read even when the first
                    // set was empty, and the method returns true either way. Example: a row with
                    // ads_type 3 sets types[3] to true.
                    r.NextResult();
                    while (r.Read())
                    {
                        types[int.Parse(r["ads_type"].ToString())] = true;
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsDetails.Connection.Close();
                }
            }
        }
        public override bool updateAdsDetails(ref int id, string poiId,string clientName, string clientContacts, string note, bool[] types)
        {
            int rv;
            lock (cmdUpdateAdsDetails)
            {
                try
                {
                    cmdUpdateAdsDetails.Parameters["@id"].Value = id;
                    cmdUpdateAdsDetails.Parameters["@poiId"].Value = poiId;
                    cmdUpdateAdsDetails.Parameters["@clientName"].Value = clientName;
                    cmdUpdateAdsDetails.Parameters["@clientContacts"].Value = clientContacts;
                    cmdUpdateAdsDetails.Parameters["@note"].Value = note;
                    // Slots 1 through 7 feed the seven flags in order; slots 0, 8 and 9 are not
                    // sent, and the array needs at least 8 elements.
                    cmdUpdateAdsDetails.Parameters["@searchUpType"].Value = types[1];
                    cmdUpdateAdsDetails.Parameters["@leftPanelBannerType"].Value = types[2];
                    cmdUpdateAdsDetails.Parameters["@keywordCloud"].Value = types[3];
                    cmdUpdateAdsDetails.Parameters["@catalogDesc"].Value = types[4];
                    cmdUpdateAdsDetails.Parameters["@catalogFlag"].Value = types[5];
                    cmdUpdateAdsDetails.Parameters["@catalogType"].Value = types[6];
                    cmdUpdateAdsDetails.Parameters["@textLinkType"].Value = types[7];
                    cmdUpdateAdsDetails.Connection.Open();
                    rv = cmdUpdateAdsDetails.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        // The procedure's Output value replaces id only when rows were affected;
                        // on false the caller's id is left as passed in.
                        id = int.Parse(cmdUpdateAdsDetails.Parameters["@id"].Value.ToString());
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdUpdateAdsDetails.Connection.Close();
                }
            }
        }
        public override bool getAdsSearchUp(out List<Guid> poiId)
        {
            poiId = new List<Guid>();
            lock (cmdGetAdsSearchUp)
            {
                try
                {
                    cmdGetAdsSearchUp.Connection.Open();
                    SqlDataReader r = cmdGetAdsSearchUp.ExecuteReader();
                    while (r.Read())
                    {
                        // new Guid(string) throws FormatException on a malformed value, so one bad
                        // row aborts the whole call; no rows gives true with an empty list.
                        poiId.Add(new Guid(r["poiId"].ToString()));
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsSearchUp.Connection.Close();
                }
            }
        }
        public override bool getAdsCatalogDesc(out List<Guid> poiId)
        {
            poiId = new List<Guid>();
            lock (cmdGetAdsCatalogDesc)
            {
                try
                {
                    cmdGetAdsCatalogDesc.Connection.Open();
                    SqlDataReader r = cmdGetAdsCatalogDesc.ExecuteReader();
                    while (r.Read())
                    {
                        // Same parsing as getAdsSearchUp: each poiId has to be a well-formed Guid
                        // string.
                        poiId.Add(new Guid(r["poiId"].ToString()));
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsCatalogDesc.Connection.Close();
                }
            }
        }
        public override bool getAdsCatalogFlag(out List<int> adsId, out List<Guid> poiId)
        {
            adsId = new List<int>();
            poiId = new List<Guid>();
            lock (cmdGetAdsCatalogFlag)
            {
                try
                {
                    cmdGetAdsCatalogFlag.Connection.Open();
                    SqlDataReader r = cmdGetAdsCatalogFlag.ExecuteReader();
                    while (r.Read())
                    {
                        // adsId[i] and poiId[i] come from the same row, so the two lists stay
                        // aligned.
                        adsId.Add(int.Parse(r["id"].ToString()));
                        poiId.Add(new Guid(r["poiId"].ToString()));
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsCatalogFlag.Connection.Close();
                }
            }
        }
        public override bool addAdsFile(int adsId, int adsType, byte[] fileContent, string fileType)
        {
            int rv;
            lock (cmdAddAdsFile)
            {
                try
                {
                    cmdAddAdsFile.Parameters["@adsId"].Value = adsId;
                    cmdAddAdsFile.Parameters["@adsType"].Value = adsType;
                    // The byte array is sent as VarBinary, its size inferred from its length.
                    cmdAddAdsFile.Parameters["@fileContent"].Value = fileContent;
                    cmdAddAdsFile.Parameters["@fileType"].Value = fileType;
                    cmdAddAdsFile.Connection.Open();
                    rv = cmdAddAdsFile.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdAddAdsFile.Connection.Close();
                }
            }
        }
        public override bool getAdsFile(int adsId, int adsType, out byte[] fileContent, out string fileType)
        {
            fileContent = null;
            fileType = string.Empty;
            lock (cmdGetAdsFile)
            {
                try
                {
                    cmdGetAdsFile.Parameters["@adsId"].Value = adsId;
                    cmdGetAdsFile.Parameters["@adsType"].Value = adsType;
                    cmdGetAdsFile.Connection.Open();
                    SqlDataReader r = cmdGetAdsFile.ExecuteReader();
                    if (r.Read())
                    {
                        // Cast directly to byte[]; the first matching row supplies both the
                        // content and its type.
                        fileContent = (byte[])r["file_content"];
                        fileType = r["file_type"].ToString();
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetAdsFile.Connection.Close();
                }
            }
        }
        public override bool addAdsCatalogType(int adsId, string data)
        {
            int rv;
            lock (cmdAddAdsCatalogType)
            {
                try
                {
                    cmdAddAdsCatalogType.Parameters["@adsId"].Value = adsId;
                    cmdAddAdsCatalogType.Parameters["@data"].Value = data;
                    cmdAddAdsCatalogType.Connection.Open();
                    rv = cmdAddAdsCatalogType.ExecuteNonQuery();
                    // A positive affected-row count means the catalog data was stored.
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdAddAdsCatalogType.Connection.Close();
                }
            }
        }
        public override bool getAdsCatalogType(int adsId, out List<string> catalogId, out List<string> catalogName)
        {
            catalogId = new List<string>(); catalogName = new List<string>();
            // Uses cmdGetAdsCatalogTypeById, not cmdGetAdsCatalogType, which serves the
            // parameterless overload.
            lock (cmdGetAdsCatalogTypeById)
            {
                try
                {
                    cmdGetAdsCatalogTypeById.Parameters["@adsId"].Value = adsId;
                    cmdGetAdsCatalogTypeById.Connection.Open();
                    SqlDataReader r = cmdGetAdsCatalogTypeById.ExecuteReader();
                    while (r.Read())
                    {
                        catalogId.Add(r["catalog_id"].ToString());
                        catalogName.Add(r["catalog_name"].ToString());
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsCatalogTypeById.Connection.Close();
                }
            }
        }
        public override string[][] getAdsCatalogType()
        {
            List<string[]> result = new List<string[]>();
            string catId;
            // Holds the current group: element 0 is the catalog id, the remaining elements are its
            // POI ids.
            List<string> list = null;
            lock (cmdGetAdsCatalogType)
            {
                try
                {
                    cmdGetAdsCatalogType.Connection.Open();
                    SqlDataReader r = cmdGetAdsCatalogType.ExecuteReader();
                    while (r.Read())
                    {
                        catId = r["catalog_id"].ToString();
                        if (list == null)
                        {
                            list = new List<string>();
                            list.Add(catId);
                            list.Add(r["poi_id"].ToString());
                        }
                        else
                        {
                            // Consecutive rows with the same catalog_id join one group; a new id
                            // closes the group. Example: rows (A,p1), (A,p2), (B,p3) give [[A, p1,
                            // p2], [B, p3]].
                            if (catId == list[0])
                            {
                                list.Add(r["poi_id"].ToString());
                            }
                            else
                            {
                                result.Add(list.ToArray());
                                list = new List<string>();
                                list.Add(catId);
                                list.Add(r["poi_id"].ToString());
                            }
                        }
                    }
                    // The last group has no following id change, so it is added here; with no rows
                    // the result is an empty array, not null.
                    if (list != null)
                        result.Add(list.ToArray());
                    
                }
                finally
                {
                    cmdGetAdsCatalogType.Connection.Close();
                }
            }
            return result.ToArray();
        }
        public override bool GetMyMapExportByID(int ID, out string name, out string dsc, out DateTime lastModified,
            out List<double> pointXs, out List<double> pointYs, out List<string> pointNames, out List<string> pointDscs, out List<string> lineNames, out List<string> lineDscs, out List<Point[]> lineNodes)
        {
            // Same line grouping as GetMyMapByID, but lines carry names and descriptions instead
            // of ids.
            int lineId = 0, tempLineId = -1;
            List<Point> points = null;
            pointNames = new List<string>(); pointDscs = new List<string>(); pointXs = new List<double>(); pointYs = new List<double>();
            lineNames = new List<string>(); lineDscs = new List<string>(); lineNodes = new List<Point[]>();
            name = string.Empty; dsc = string.Empty; lastModified = DateTime.Now;
            lock (cmdGetMyMapExportByID)
            {
                try
                {
                    // Only the map id is sent; the procedure decides whether the map can be
                    // exported.
                    cmdGetMyMapExportByID.Parameters["@id"].Value = ID;
                    cmdGetMyMapExportByID.Connection.Open();
                    SqlDataReader r = cmdGetMyMapExportByID.ExecuteReader();
                    if (r.Read())
                    {
                        name = r["name"].ToString();
                        dsc = r["description"].ToString();
                        lastModified = (DateTime)r["lastModified"];
                        r.NextResult();
                        while (r.Read())
                        {
                            pointXs.Add((double)r["x"]);
                            pointYs.Add((double)r["y"]);
                            pointNames.Add(r["name"].ToString());
                            pointDscs.Add(r["description"].ToString());
                        }
                        r.NextResult();
                        while (r.Read())
                        {
                            tempLineId = (int)r["id"];
                            if (tempLineId != lineId)
                            {
                                lineNames.Add(r["name"].ToString());
                                lineDscs.Add(r["description"].ToString());
                                // The previous line is flushed before starting a new one, keeping
                                // lineNodes aligned with lineNames and lineDscs.
                                if (points != null) lineNodes.Add(points.ToArray());
                                points = new List<Point>();
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                                lineId = tempLineId;
                            }
                            else
                            {
                                points.Add(new Point((int)r["x"], (int)r["y"]));
                            }
                        }
                        // Adds the last line, which no id change flushed.
                        if (points != null) lineNodes.Add(points.ToArray());
                        return true;
                    }
                }
                finally
                {
                    cmdGetMyMapExportByID.Connection.Close();
                }
            }
            return false;
        }
        public override bool addAdsTextLink(int adsId, string linkHref, string linkText, string extraText, bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab)
        {
            int rv;
            lock (cmdAddAdsTextLink)
            {
                try
                {
                    cmdAddAdsTextLink.Parameters["@adsId"].Value = adsId;
                    cmdAddAdsTextLink.Parameters["@linkHref"].Value = linkHref;
                    cmdAddAdsTextLink.Parameters["@linkText"].Value = linkText;
                    cmdAddAdsTextLink.Parameters["@extraText"].Value = extraText;
                    // Each bool goes into its Bit parameter, one per tab the link appears on.
                    cmdAddAdsTextLink.Parameters["@catalogTab"].Value = isInCatalogTab;
                    cmdAddAdsTextLink.Parameters["@mainTab"].Value = isInMainTab;
                    cmdAddAdsTextLink.Parameters["@myMapsTab"].Value = isInMyMapsTab;
                    cmdAddAdsTextLink.Parameters["@routesTab"].Value = isInRoutesTab;
                    cmdAddAdsTextLink.Parameters["@selectedObjsTab"].Value = isInSelectedObjsTab;
                    cmdAddAdsTextLink.Parameters["@busTab"].Value = isInBusTab;
                    cmdAddAdsTextLink.Connection.Open();
                    rv = cmdAddAdsTextLink.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdAddAdsTextLink.Connection.Close();
                }
            }
        }
        public override bool getAdsTextLink(int adsId, out string linkHref, out string linkText, out string extraText, out bool isInCatalogTab, out bool isInMainTab, out bool isInMyMapsTab, out bool isInRoutesTab, out bool isInSelectedObjsTab, out bool isInBusTab)
        {
            linkHref = string.Empty;
            linkText = string.Empty;
            extraText = string.Empty;
            isInCatalogTab = false;
            isInMainTab = false;
            isInMyMapsTab = false;
            isInRoutesTab = false;
            isInBusTab = false;
            isInSelectedObjsTab = false;
            lock (cmdGetAdsTextLinkById)
            {
                try
                {
                    cmdGetAdsTextLinkById.Parameters["@adsId"].Value = adsId;
                    cmdGetAdsTextLinkById.Connection.Open();
                    SqlDataReader r = cmdGetAdsTextLinkById.ExecuteReader();
                    if (r.Read())
                    {
                        linkHref = r["link_href"].ToString();
                        linkText = r["link_text"].ToString();
                        extraText = r["extra_text"].ToString();
                        // Columns are unboxed straight to bool; note the column names mymaps_tab
                        // and selectedobj_tab differ from the parameter names.
                        isInCatalogTab = (bool)r["catalog_tab"];
                        isInMainTab = (bool)r["main_tab"];
                        isInMyMapsTab = (bool)r["mymaps_tab"];
                        isInRoutesTab = (bool)r["routes_tab"];
                        isInSelectedObjsTab = (bool)r["selectedobj_tab"];
                        isInBusTab = (bool)r["bus_tab"];
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetAdsTextLinkById.Connection.Close();
                }
            }
        }
        public override bool getAdsTextLink(bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab, out List<int> adsIds, out List<string> linkHrefs, out List<string> linkTexts, out List<string> extraTexts)
        {
            adsIds = new List<int>();
            linkHrefs = new List<string>();
            linkTexts = new List<string>();
            extraTexts = new List<string>();
            lock (cmdGetAdsTextLink)
            {
                try
                {
                    // The six flags filter which links come back; their meaning as a filter is
                    // defined by the procedure.
                    cmdGetAdsTextLink.Parameters["@catalogTab"].Value = isInCatalogTab;
                    cmdGetAdsTextLink.Parameters["@mainTab"].Value = isInMainTab;
                    cmdGetAdsTextLink.Parameters["@myMapsTab"].Value = isInMyMapsTab;
                    cmdGetAdsTextLink.Parameters["@routesTab"].Value = isInRoutesTab;
                    cmdGetAdsTextLink.Parameters["@selectedObjsTab"].Value = isInSelectedObjsTab;
                    cmdGetAdsTextLink.Parameters["@busTab"].Value = isInBusTab;
                    cmdGetAdsTextLink.Connection.Open();
                    SqlDataReader r = cmdGetAdsTextLink.ExecuteReader();
                    while (r.Read())
                    {
                        adsIds.Add(int.Parse(r["ads_id"].ToString()));
                        linkHrefs.Add(r["link_href"].ToString());
                        linkTexts.Add(r["link_text"].ToString());
                        extraTexts.Add(r["extra_text"].ToString());
                    }
                    // True whenever the procedure runs; the four lists are aligned row by row and
                    // empty when nothing matches.
                    return true;
                }
                finally
                {
                    cmdGetAdsTextLink.Connection.Close();
                }
            }
        }
        public override bool addAdsBanner(int adsId, string bannerLink, int height, int width, bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab)
        {
            int rv;
            lock (cmdAddAdsBanner)
            {
                try
                {
                    cmdAddAdsBanner.Parameters["@adsId"].Value = adsId;
                    cmdAddAdsBanner.Parameters["@bannerLink"].Value = bannerLink;
                    // Height and width are stored as Int alongside the link.
                    cmdAddAdsBanner.Parameters["@height"].Value = height;
                    cmdAddAdsBanner.Parameters["@width"].Value = width;
                    cmdAddAdsBanner.Parameters["@catalogTab"].Value = isInCatalogTab;
                    cmdAddAdsBanner.Parameters["@mainTab"].Value = isInMainTab;
                    cmdAddAdsBanner.Parameters["@myMapsTab"].Value = isInMyMapsTab;
                    cmdAddAdsBanner.Parameters["@routesTab"].Value = isInRoutesTab;
                    cmdAddAdsBanner.Parameters["@selectedObjsTab"].Value = isInSelectedObjsTab;
                    cmdAddAdsBanner.Parameters["@busTab"].Value = isInBusTab;
                    cmdAddAdsBanner.Connection.Open();
                    rv = cmdAddAdsBanner.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdAddAdsBanner.Connection.Close();
                }
            }
        }
        public override bool getAdsBanner(int adsId, out string bannerLink, out int height, out int width, out bool isInCatalogTab, out bool isInMainTab, out bool isInMyMapsTab, out bool isInRoutesTab, out bool isInSelectedObjsTab, out bool isInBusTab)
        {
            bannerLink = string.Empty;
            height = 0; width = 0;
            isInCatalogTab = false;
            isInMainTab = false;
            isInMyMapsTab = false;
            isInRoutesTab = false;
            isInBusTab = false;
            isInSelectedObjsTab = false;
            lock (cmdGetAdsBannerById)
            {
                try
                {
                    cmdGetAdsBannerById.Parameters["@adsId"].Value = adsId;
                    cmdGetAdsBannerById.Connection.Open();
                    SqlDataReader r = cmdGetAdsBannerById.ExecuteReader();
                    if (r.Read())
                    {
                        bannerLink = r["banner_link"].ToString();
                        // Height and width are parsed from their string form.
                        height = int.Parse(r["height"].ToString());
                        width = int.Parse(r["width"].ToString());
                        isInCatalogTab = (bool)r["catalog_tab"];
                        isInMainTab = (bool)r["main_tab"];
                        isInMyMapsTab = (bool)r["mymaps_tab"];
                        isInRoutesTab = (bool)r["routes_tab"];
                        isInSelectedObjsTab = (bool)r["selectedobj_tab"];
                        isInBusTab = (bool)r["bus_tab"];
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdGetAdsBannerById.Connection.Close();
                }
            }
        }
        public override bool getAdsBanner(bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab, out List<int> adsIds, out List<string> bannerLinks, out List<int> heights, out List<int> widths, out List<string> bannerTypes)
        {
            adsIds = new List<int>();
            bannerLinks = new List<string>();
            heights = new List<int>();
            widths = new List<int>();
            bannerTypes = new List<string>();
            lock (cmdGetAdsBanner)
            {
                try
                {
                    // Same six tab filters as getAdsTextLink.
                    cmdGetAdsBanner.Parameters["@catalogTab"].Value = isInCatalogTab;
                    cmdGetAdsBanner.Parameters["@mainTab"].Value = isInMainTab;
                    cmdGetAdsBanner.Parameters["@myMapsTab"].Value = isInMyMapsTab;
                    cmdGetAdsBanner.Parameters["@routesTab"].Value = isInRoutesTab;
                    cmdGetAdsBanner.Parameters["@selectedObjsTab"].Value = isInSelectedObjsTab;
                    cmdGetAdsBanner.Parameters["@busTab"].Value = isInBusTab;
                    cmdGetAdsBanner.Connection.Open();
                    SqlDataReader r = cmdGetAdsBanner.ExecuteReader();
                    while (r.Read())
                    {
                        adsIds.Add(int.Parse(r["ads_id"].ToString()));
                        bannerLinks.Add(r["banner_link"].ToString());
                        heights.Add(int.Parse(r["height"].ToString()));
                        widths.Add(int.Parse(r["width"].ToString()));
                        // The banner type comes from the file_type column, so the lists pair each
                        // banner with the type of its stored file.
                        bannerTypes.Add(r["file_type"].ToString());
                    }
                    return true;
                }
                finally
                {
                    cmdGetAdsBanner.Connection.Close();
                }
            }
        }
        public override bool deleteAds(int adsId)
        {
            int rv;
            lock (cmdDeleteAds)
            {
                try
                {
                    cmdDeleteAds.Parameters["@adsId"].Value = adsId;
                    cmdDeleteAds.Connection.Open();
                    // A positive affected-row count means the advertising record was removed.
                    rv = cmdDeleteAds.ExecuteNonQuery();
                    if (rv > 0)
                    {
                        return true;
                    }
                    return false;
                }
                finally
                {
                    cmdDeleteAds.Connection.Close();
                }
            }
        }
        #endregion
    }
}
