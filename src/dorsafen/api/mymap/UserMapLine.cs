/*
 * Represents one line drawn on a user map, and reads, creates, updates or deletes it through an
 * ssDataAccess borrowed from ssDataAccessManager for each call. Instances built by UserMap use the
 * id constructor plus Load and never touch the database. Instances built with the map id, user id
 * and email constructor supply those values to the data calls. Every data method takes the line id
 * as an argument instead of reading _id.
 */
#region Using

using System;
using System.Drawing;
using System.Data.SqlClient;

using Support.dal;
using Support.config;

#endregion

namespace dorsafen.api.mymap {

public class UserMapLine
{
    /// <summary>
    /// Only the Load overloads set this. Create, GetDetailsByID and Update leave it unchanged, so
    /// it is null unless loaded.
    /// </summary>
    private Point[] _XYs;


    private int _id;
    private int _userId;
    private int _mapId;

    private String _name;
    private String _description;

    private String _userEmail;

    #region Properties

    public int ID
    {
        get { return _id ; }
    }

    public Point[] XYs
    {
        get { return _XYs;}
    }

    public String Name
    {
        get {return _name;}
    }

    public String Description
    {
        get{ return _description; }
    }


    #endregion

    #region Constructors

    public UserMapLine()
    {
    }

    public UserMapLine( int id)
    {
        _id = id;
    }

    /// <summary>
    /// A null mapId leaves _mapId at 0, which Create then sends.
    /// </summary>
    public UserMapLine(int? mapId, int userId, String userEmail)
    {
        if (mapId != null)
        {
            _mapId = mapId.Value;
        }
        _userId = userId;
        _userEmail = userEmail;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The x and y strings go to AddMyMapLine unparsed and are not stored here. On success only _id
    /// changes, taking the returned id; on failure nothing changes.
    /// </summary>
    public bool Create(String x, String y, DateTime currentTime)
    {
        int returnedID;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.AddMyMapLine(x, y, _mapId, _userId, _userEmail, currentTime, out returnedID);
        ssDataAccessManager.ReleaseDataAccess(Access);

        if(result)
        {
            _id = returnedID;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Stores the given array reference as is, so later changes to that array show through XYs.
    /// </summary>
    public void Load(int id, Point[] xys, String name)
    {
        _id = id;
        _XYs = xys;
        _name = name;
    }

    /// <summary>
    /// Leaves _id at whatever the constructor set, which for lines built by UserMap.Export is the
    /// map id.
    /// </summary>
    public void Load(Point[] xys, String name, String description)
    {
        _XYs = xys;
        _name = name;
        _description = description;
    }

    /// <summary>
    /// Scoped by _userId, and refreshes only the name and description.
    /// </summary>
    public bool GetDetailsByID(int id)
    {
        String name;
        String description;
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMapLineByID(id, _userId, out name, out description);
        ssDataAccessManager.ReleaseDataAccess(Access);
        if (result)
        {
            _id = id;
            _name = name;
            _description = description;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Looks the line up by map id instead of _userId.
    /// </summary>
    public bool GetDetailsByID(int id, int mapId)
    {
        String name;
        String description;
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMapViewLineByID(id, mapId, out name, out description);
        ssDataAccessManager.ReleaseDataAccess(Access);
        if (result)
        {
            _id = id;
            _name = name;
            _description = description;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Sends no coordinates, so _XYs keeps its value.
    /// </summary>
    public bool Update(int id, String name, String description, DateTime currentTime)
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.UpdateMyMapLine(id, _userId, _userEmail, name, description, currentTime);
        ssDataAccessManager.ReleaseDataAccess(Access);
        if (result)
        {
            _id = id;
            _name = name;
            _description = description;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Leaves every field unchanged, whatever the result.
    /// </summary>
    public bool Delete(int id, DateTime currentTime)
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.DeleteMyMapLine(id, _userId, currentTime);
        ssDataAccessManager.ReleaseDataAccess(Access);
        return result;


    }

    #endregion
}

}
