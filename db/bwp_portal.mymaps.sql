-- Portal database (catalog bwp_portal): the stored procedures of "my maps", in T-SQL.
-- Run after db/bwp_portal.sql, which creates the tables MyMaps, MyMapPoints, MyMapLines and
-- MyMapLineNodes. Called by src/Support/dal/ssMSSQLDataAccess.cs (CommandType.StoredProcedure, the
-- parameters in the order and with the names the C# adds them) for dorsafen.api.mymap.UserMap,
-- UserMapPoint and UserMapLine.
-- Rules the C# relies on:
--   * no SET NOCOUNT ON: the callers test the summed row counts of INSERT/UPDATE/DELETE (rv > 0);
--   * every SELECT of a multi-result procedure gives its result set, also when empty (NextResult);
--   * the output @id is always set (the callers cast or parse it);
--   * a map, point or line is changed or read with a user id only when that user owns the map;
--   * line nodes come back grouped by line id, in drawing order.
-- Map access (MyMaps.access): 0 private, 1 shared (by accessKey), 2 public.

-- A new map for @userId with a fresh 8-character access key; @id receives the new map's id.
CREATE PROCEDURE [createMyMap]
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @name         nvarchar(250) = NULL,
    @description  ntext = NULL,
    @access       tinyint,
    @lastModified datetime,
    @id           int OUTPUT
AS
BEGIN
    INSERT INTO [MyMaps] ([userId], [userEmail], [name], [description], [access], [accessKey], [lastModified])
    VALUES (@userId, @userEmail, @name, @description, @access, LEFT(NEWID(), 8), @lastModified);
    SET @id = SCOPE_IDENTITY();
END
GO

-- The map of its owner: the map row, its points, its line nodes (no map row when @userId does
-- not own it; the point and line sets are then empty too).
CREATE PROCEDURE [getMyMapByID]
    @id     int,
    @userId int
AS
BEGIN
    SELECT [name], [description], [access], [accessKey], [lastModified]
    FROM [MyMaps]
    WHERE [id] = @id AND [userId] = @userId;

    SELECT p.[id], p.[icon], p.[x], p.[y], p.[name]
    FROM [MyMapPoints] p INNER JOIN [MyMaps] m ON m.[id] = p.[mapId]
    WHERE m.[id] = @id AND m.[userId] = @userId
    ORDER BY p.[id];

    SELECT l.[id], l.[name], n.[x], n.[y]
    FROM [MyMapLines] l
         INNER JOIN [MyMaps] m ON m.[id] = l.[mapId]
         INNER JOIN [MyMapLineNodes] n ON n.[lineId] = l.[id]
    WHERE m.[id] = @id AND m.[userId] = @userId
    ORDER BY l.[id], n.[seq];
END
GO

-- Deletes the map with its lines, their nodes and its points; nothing when @userId does not own it.
CREATE PROCEDURE [deleteMyMapByID]
    @id     int,
    @userId int
AS
BEGIN
    DELETE FROM [MyMapLineNodes]
    WHERE [lineId] IN (SELECT l.[id] FROM [MyMapLines] l INNER JOIN [MyMaps] m ON m.[id] = l.[mapId]
                       WHERE m.[id] = @id AND m.[userId] = @userId);
    DELETE FROM [MyMapLines]
    WHERE [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [id] = @id AND [userId] = @userId);
    DELETE FROM [MyMapPoints]
    WHERE [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [id] = @id AND [userId] = @userId);
    DELETE FROM [MyMaps]
    WHERE [id] = @id AND [userId] = @userId;
END
GO

-- The maps of one user.
CREATE PROCEDURE [getMyMaps]
    @userId int
AS
BEGIN
    SELECT [id], [name], [access]
    FROM [MyMaps]
    WHERE [userId] = @userId
    ORDER BY [id];
END
GO

-- Changes the map's name, description and access; nothing when @userId does not own it.
CREATE PROCEDURE [updateMyMap]
    @id           int,
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @name         nvarchar(250) = NULL,
    @description  ntext = NULL,
    @access       tinyint,
    @lastModified datetime
AS
BEGIN
    UPDATE [MyMaps]
    SET [userEmail] = @userEmail, [name] = @name, [description] = @description,
        [access] = @access, [lastModified] = @lastModified
    WHERE [id] = @id AND [userId] = @userId;
END
GO

-- A map as a viewer sees it, by map id and access key. status: 1 = the viewer may see the map
-- (it is public, or shared and @accessKey is its key), 0 = not (private, or shared with another
-- key or none). The name, the other columns and the point and line sets come back either way:
-- UserMap decides from status what a viewer gets (an admin gets the map also when status is 0).
CREATE PROCEDURE [getMyMapViewByID]
    @id        int,
    @accessKey char(8) = NULL
AS
BEGIN
    SELECT CASE WHEN [access] = 2 OR ([access] = 1 AND [accessKey] = @accessKey) THEN 1 ELSE 0 END AS [status],
           [name], [description], [lastModified], [access]
    FROM [MyMaps]
    WHERE [id] = @id;

    SELECT [id], [icon], [x], [y], [name]
    FROM [MyMapPoints]
    WHERE [mapId] = @id
    ORDER BY [id];

    SELECT l.[id], l.[name], n.[x], n.[y]
    FROM [MyMapLines] l INNER JOIN [MyMapLineNodes] n ON n.[lineId] = l.[id]
    WHERE l.[mapId] = @id
    ORDER BY l.[id], n.[seq];
END
GO

-- A map for export, by map id alone (the caller decides who may export): the map row, its points
-- with descriptions, its line nodes with each line's name and description.
CREATE PROCEDURE [getMyMapExportByID]
    @id int
AS
BEGIN
    SELECT [name], [description], [lastModified]
    FROM [MyMaps]
    WHERE [id] = @id;

    SELECT [x], [y], [name], [description]
    FROM [MyMapPoints]
    WHERE [mapId] = @id
    ORDER BY [id];

    SELECT l.[id], l.[name], l.[description], n.[x], n.[y]
    FROM [MyMapLines] l INNER JOIN [MyMapLineNodes] n ON n.[lineId] = l.[id]
    WHERE l.[mapId] = @id
    ORDER BY l.[id], n.[seq];
END
GO

-- Adds a point to a map that @userId owns; @id receives the point's id, or -1 (and no row is
-- counted) when the map is not the user's.
CREATE PROCEDURE [addMyMapPoint]
    @x            float,
    @y            float,
    @name         nvarchar(250) = NULL,
    @description  ntext = NULL,
    @mapId        int,
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @lastModified datetime,
    @icon         int,
    @id           int OUTPUT
AS
BEGIN
    SET @id = -1;
    IF EXISTS (SELECT [id] FROM [MyMaps] WHERE [id] = @mapId AND [userId] = @userId)
    BEGIN
        INSERT INTO [MyMapPoints] ([mapId], [x], [y], [name], [description], [icon], [userEmail], [lastModified])
        VALUES (@mapId, @x, @y, @name, @description, @icon, @userEmail, @lastModified);
        SET @id = SCOPE_IDENTITY();
        UPDATE [MyMaps] SET [lastModified] = @lastModified WHERE [id] = @mapId AND [userId] = @userId;
    END
END
GO

-- A point of a map that @userId owns.
CREATE PROCEDURE [getMyMapPointByID]
    @id     int,
    @userId int
AS
BEGIN
    SELECT p.[name], p.[description]
    FROM [MyMapPoints] p INNER JOIN [MyMaps] m ON m.[id] = p.[mapId]
    WHERE p.[id] = @id AND m.[userId] = @userId;
END
GO

-- A point as a viewer sees it, by point and map id; none on a private map.
CREATE PROCEDURE [getMyMapViewPointByID]
    @id    int,
    @mapId int
AS
BEGIN
    SELECT p.[name], p.[description]
    FROM [MyMapPoints] p INNER JOIN [MyMaps] m ON m.[id] = p.[mapId]
    WHERE p.[id] = @id AND p.[mapId] = @mapId AND m.[access] <> 0;
END
GO

-- Deletes a point of a map that @userId owns and marks the map changed.
CREATE PROCEDURE [deleteMyMapPoint]
    @id           int,
    @userId       int,
    @lastModified datetime
AS
BEGIN
    UPDATE [MyMaps] SET [lastModified] = @lastModified
    WHERE [userId] = @userId AND [id] IN (SELECT [mapId] FROM [MyMapPoints] WHERE [id] = @id);
    DELETE FROM [MyMapPoints]
    WHERE [id] = @id AND [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [userId] = @userId);
END
GO

-- Changes a point of a map that @userId owns and marks the map changed.
CREATE PROCEDURE [updateMyMapPoint]
    @id           int,
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @name         nvarchar(250) = NULL,
    @description  ntext = NULL,
    @x            float,
    @y            float,
    @lastModified datetime,
    @icon         int
AS
BEGIN
    UPDATE [MyMapPoints]
    SET [userEmail] = @userEmail, [name] = @name, [description] = @description,
        [x] = @x, [y] = @y, [lastModified] = @lastModified, [icon] = @icon
    WHERE [id] = @id AND [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [userId] = @userId);
    UPDATE [MyMaps] SET [lastModified] = @lastModified
    WHERE [userId] = @userId AND [id] IN (SELECT [mapId] FROM [MyMapPoints] WHERE [id] = @id);
END
GO

-- Adds a line to a map that @userId owns. @xs and @ys are the nodes' x and y as comma-separated
-- integers ('10,20,30' and '11,21,31' give the nodes (10,11), (20,21), (30,31)); the name and
-- description are set later by updateMyMapLine. @id receives the line's id, or 0 when the map is
-- not the user's.
CREATE PROCEDURE [addMyMapLine]
    @xs           varchar(max) = NULL,
    @ys           varchar(max) = NULL,
    @mapId        int,
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @lastModified datetime,
    @id           int OUTPUT
AS
BEGIN
    DECLARE @xr varchar(max), @yr varchar(max), @px int, @py int, @nx int, @ny int, @seq int;
    SET @id = 0;
    IF EXISTS (SELECT [id] FROM [MyMaps] WHERE [id] = @mapId AND [userId] = @userId)
    BEGIN
        INSERT INTO [MyMapLines] ([mapId], [name], [description], [userEmail], [lastModified])
        VALUES (@mapId, N'', N'', @userEmail, @lastModified);
        SET @id = SCOPE_IDENTITY();

        SET @xr = CONCAT(@xs, ',');
        SET @yr = CONCAT(@ys, ',');
        SET @seq = 0;
        WHILE CHARINDEX(',', @xr) > 0 AND CHARINDEX(',', @yr) > 0
        BEGIN
            SET @px = CHARINDEX(',', @xr);
            SET @py = CHARINDEX(',', @yr);
            IF @px > 1 AND @py > 1
            BEGIN
                SET @nx = LEFT(@xr, @px - 1);
                SET @ny = LEFT(@yr, @py - 1);
                SET @seq = @seq + 1;
                INSERT INTO [MyMapLineNodes] ([lineId], [seq], [x], [y]) VALUES (@id, @seq, @nx, @ny);
            END
            SET @xr = SUBSTRING(@xr, @px + 1, LEN(@xr));
            SET @yr = SUBSTRING(@yr, @py + 1, LEN(@yr));
        END

        UPDATE [MyMaps] SET [lastModified] = @lastModified WHERE [id] = @mapId AND [userId] = @userId;
    END
END
GO

-- A line of a map that @userId owns.
CREATE PROCEDURE [getMyMapLineByID]
    @id     int,
    @userId int
AS
BEGIN
    SELECT l.[name], l.[description]
    FROM [MyMapLines] l INNER JOIN [MyMaps] m ON m.[id] = l.[mapId]
    WHERE l.[id] = @id AND m.[userId] = @userId;
END
GO

-- A line as a viewer sees it, by line and map id; none on a private map.
CREATE PROCEDURE [getMyMapViewLineByID]
    @id    int,
    @mapId int
AS
BEGIN
    SELECT l.[name], l.[description]
    FROM [MyMapLines] l INNER JOIN [MyMaps] m ON m.[id] = l.[mapId]
    WHERE l.[id] = @id AND l.[mapId] = @mapId AND m.[access] <> 0;
END
GO

-- Names and describes a line of a map that @userId owns and marks the map changed.
CREATE PROCEDURE [updateMyMapLine]
    @id           int,
    @userId       int,
    @userEmail    varchar(50) = NULL,
    @name         nvarchar(50) = NULL,
    @description  nvarchar(250) = NULL,
    @lastModified datetime
AS
BEGIN
    UPDATE [MyMapLines]
    SET [userEmail] = @userEmail, [name] = @name, [description] = @description, [lastModified] = @lastModified
    WHERE [id] = @id AND [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [userId] = @userId);
    UPDATE [MyMaps] SET [lastModified] = @lastModified
    WHERE [userId] = @userId AND [id] IN (SELECT [mapId] FROM [MyMapLines] WHERE [id] = @id);
END
GO

-- Deletes a line with its nodes from a map that @userId owns and marks the map changed.
CREATE PROCEDURE [deleteMyMapLine]
    @id           int,
    @userId       int,
    @lastModified datetime
AS
BEGIN
    UPDATE [MyMaps] SET [lastModified] = @lastModified
    WHERE [userId] = @userId AND [id] IN (SELECT [mapId] FROM [MyMapLines] WHERE [id] = @id);
    DELETE FROM [MyMapLineNodes]
    WHERE [lineId] IN (SELECT l.[id] FROM [MyMapLines] l INNER JOIN [MyMaps] m ON m.[id] = l.[mapId]
                       WHERE l.[id] = @id AND m.[userId] = @userId);
    DELETE FROM [MyMapLines]
    WHERE [id] = @id AND [mapId] IN (SELECT [id] FROM [MyMaps] WHERE [userId] = @userId);
END
GO
