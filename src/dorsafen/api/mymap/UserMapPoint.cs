/*
 * Represents one named, iconed point on a user map at double X and Y. Its data comes either from
 * values UserMap supplies, or through an ssDataAccess borrowed from ssDataAccessManager per call
 * for create, read, update and delete. The three-argument constructor supplies the map id, user id
 * and email that the data calls send. Create copies its arguments into the fields and then calls
 * Save, which inserts from those fields. Save therefore depends on the fields having been filled
 * first.
 */
#region Using

using System;
using System.Data.SqlClient;

using Support.dal;
using Support.config;


#endregion

namespace dorsafen.api.mymap {
public class UserMapPoint
{
    private int _id;
    private String _name;
    private String _description;
    private double _x;
    private double _y;

    private int _mapId;
    private int _userId;
    private String _userEmail;
    /// <summary>
    /// Only Create sets this, so Save after Load alone sends default(DateTime), which is
    /// DateTime.MinValue.
    /// </summary>
    private DateTime _currentTime;

    /// <summary>
    /// Defaults to 0; only Create, the five-argument Load and Update change it.
    /// </summary>
    private int _icon;

    #region Some Properties

    public int ID
    {
        get { return _id;}
    }

    public String Name 
    {
        get{ return _name; }
    }

    public String Description
    {
        get{ return _description; }
    }

    public double X
    {
        get{ return _x; }
    }

    public double Y
    {
        get { return _y; }
    }

    public int Icon
    {
        get { return _icon; }
    }

    #endregion

    #region Constructors

    public UserMapPoint()
    {
    }

    public UserMapPoint( int id )
    {
        _id = id;
    }

    /// <summary>
    /// A null mapId leaves _mapId at 0, which Save then sends.
    /// </summary>
    public UserMapPoint( int? mapId, int userId, String userEmail)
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
    /// If Save fails, the fields keep the new values while _id keeps its old one.
    /// </summary>
    public bool Create(double x, double y, String name, String description, DateTime currentTime, int icon)
    {
        _x = x;
        _y = y;
        _name = name;
        _description = description;
        _currentTime = currentTime;
        _icon = icon;

        return Save();
    }

    public void Load(int id, double x, double y, String name, int icon)
    {
        _id = id;
        _icon = icon;
        _x = x;
        _y = y;
        _name = name;
    }

    /// <summary>
    /// Sets neither _id nor the icon, so ID stays whatever the constructor gave (the map id for
    /// points built by UserMap.Export) and Icon stays 0.
    /// </summary>
    public void Load(double x, double y, String name, String description)
    {
        _x = x;
        _y = y;
        _name = name;
        _description = description;
    }

    /// <summary>
    /// Calls AddMyMapPoint with the current fields on every call; on success _id becomes the
    /// returned id.
    /// </summary>
    public bool Save()
    {
        int returnedID;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.AddMyMapPoint(
            _x, _y, _name, _description, _mapId, _userId, _userEmail, _currentTime, _icon, out returnedID);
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
    /// Scoped by _userId. Refreshes only the name and description, leaving coordinates and icon as
    /// they were.
    /// </summary>
    public bool GetDetailsByID(int id)
    {
        String name;
        String description;
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMapPointByID(id, _userId, out name, out description);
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
    /// Looks the point up by map id instead of _userId; as above, only ID, name and description
    /// change.
    /// </summary>
    public bool GetDetailsByID(int id, int mapId)
    {
        String name;
        String description;
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMapViewPointByID(id, mapId, out name, out description);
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
    public bool DeleteByID(int id, DateTime currentTime)
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.DeleteMyMapPoint(id, _userId, currentTime);
        ssDataAccessManager.ReleaseDataAccess(Access);
        return result;
    }

    /// <summary>
    /// Fields, including _id, are overwritten only when UpdateMyMapPoint succeeds. _mapId and
    /// _currentTime are never changed here.
    /// </summary>
    public bool Update(int id, String name, String description, double x, double y, DateTime currentTime, int icon)
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.UpdateMyMapPoint(id, _userId, _userEmail, name, description, x, y, currentTime, icon);
        ssDataAccessManager.ReleaseDataAccess(Access);

        if(result)
        {
            _id = id;
            _icon = icon;
            _name = name;
            _description = description;
            _x = x;
            _y = y;
            return true;
        }
        else
        {
            return false;
        }
    }

    #endregion
}
}
