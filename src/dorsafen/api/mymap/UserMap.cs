/*
 * Models one saved user map with its point and line children, reading and writing it through an
 * ssDataAccess that each method borrows from ssDataAccessManager and releases afterwards.
 * Construct it with a user id and email before calling Create, Save, the one-argument
 * GetDetailsByID, DeleteByID or Update, since these send _userID to the data layer. The loaders
 * receive parallel lists through out parameters and turn each index into a UserMapPoint or
 * UserMapLine, appended to this instance. GetAll returns lightweight maps that hold only ID, Name
 * and Access.
 */
#region Using

using System;
using System.Drawing;
using System.Data.SqlClient;
using System.Collections.Generic;

using Support.dal;

#endregion

// UserMap is internal; the tests drive it directly.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("bwp_map.Tests")]

namespace dorsafen.api.mymap {
/// <summary>
/// Stored as its integer value ((int) on write, cast back on read), so 0, 1 and 2 must stay in step
/// with the data layer.
/// </summary>
public enum UserMapAccess { Private = 0, Shared = 1, Public = 2 };

class UserMap
{
    private int _id;
    private UserMapAccess _access;
    private String _name;
    private String _description;
    /// <summary>
    /// Only the one-argument GetDetailsByID sets this; on a fresh instance the other loaders leave
    /// it null.
    /// </summary>
    private String _accessKey;
    private int _userID;
    private String _userEmail;

    /// <summary>
    /// Filled only by the loaders, which append without clearing, so loading twice into one
    /// instance duplicates every point and line.
    /// </summary>
    private List<UserMapPoint> _points;
    private List<UserMapLine> _lines;

    private DateTime _lastModified;
    /// <summary>
    /// Set true by Export or by a permitted view load, and false when a view load is refused.
    /// </summary>
    private bool _adminStatus;

    #region Public Properties

    public DateTime LastModified
    {
        get { return _lastModified; }
    }

    public String Name
    {
        get { return _name; }
        set { _name = value; }
    }

    public String Description
    {
        get { return _description; }
        set { _description = value; }
    }

    public UserMapAccess Access
    {
        get { return _access; }
        set { _access = value; }
    }

    public int ID
    {
        get { return _id; }
        set { _id = value; }
    }

    /// <summary>
    /// ToArray builds a new array on each call, so adding to or removing from it leaves the map's
    /// list unchanged, though the UserMapPoint objects themselves are shared.
    /// </summary>
    public UserMapPoint[] Points
    {
        get { return _points.ToArray(); }
    }

    public UserMapLine[] Lines
    {
        get { return _lines.ToArray(); }
    }

    public String AccessKey
    {
        get
        {
            return _accessKey;
        }
    }

    public bool AdminStatus
    {
        get { return _adminStatus; }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Used by GetAll. _userID stays 0 and _userEmail stays null, and these are the values any
    /// later user-scoped call sends.
    /// </summary>
    public UserMap()
    {
        _points = new List<UserMapPoint>();
        _lines = new List<UserMapLine>();
    }

    public UserMap(int userID, String userEmail)
    {
        _points = new List<UserMapPoint>();
        _lines = new List<UserMapLine>();
        _userID = userID;
        _userEmail = userEmail;
    }

    #endregion

    #region DB access methods

    /// <summary>
    /// The access string must be exactly "shared", "public" or "private" (case-sensitive). Anything
    /// else, such as "Public", returns false before any field is changed or saved.
    /// </summary>
    public bool Create(String name, String description, String access, DateTime lastModified)
    {
        if (access == "shared")
        {
            _access = UserMapAccess.Shared;
        }
        else if (access == "public")
        {
            _access = UserMapAccess.Public;
        }
        else if (access == "private")
        {
            _access = UserMapAccess.Private;
        }
        else
        {
            return false;
        }

        _name = name;
        _description = description;
        _lastModified = lastModified;

        return Save();
    }

    /// <summary>
    /// Takes the value AddNewMyMap returns as the new _id. A return of -1 gives false; any other
    /// value gives true.
    /// </summary>
    public bool Save()
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        try
        {
            _id = Access.AddNewMyMap(_userID, _userEmail, _name, _description, (int)_access, _lastModified);
        }
        finally
        {
            // The release sits in finally so the data access is handed back even when AddNewMyMap
            // throws. The exception still propagates, and _id keeps its old value.
            ssDataAccessManager.ReleaseDataAccess(Access);
        }
        if (_id == -1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads the map only if the data layer finds it for id and this instance's _userID. On
    /// success, the scalar fields, including _accessKey, are copied, and the point and line lists
    /// are walked by index. Each list must be at least as long as pointsID (or linesID), or an
    /// ArgumentOutOfRangeException follows. On false, nothing changes.
    /// </summary>
    public bool GetDetailsByID(int id)
    {
        String name;
        String description;
        int access;
        String accessKey;
        DateTime lastModified;

        List<int> pointsID;
        List<int> pointsIcon;
        List<double> pointsX;
        List<double> pointsY;
        List<String> pointsName;

        List<int> linesID;
        List<Point[]> linesXYs;
        List<String> linesName;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result;
        try
        {
            result = Access.GetMyMapByID(
                id, _userID, out name, out description, out access, out accessKey, out lastModified,
                out pointsID, out pointsIcon, out pointsX, out pointsY, out pointsName,
                out linesID, out linesName, out linesXYs);
        }
        finally
        {
            ssDataAccessManager.ReleaseDataAccess(Access);
        }

        if (result)
        {
            _id = id;
            _name = name;
            _description = description;
            _access = (UserMapAccess)access;
            _accessKey = accessKey;
            _lastModified = lastModified;

            int pLength = pointsID.Count;
            for (int i = 0; i < pLength; i++)
            {
                // The five-argument Load replaces the map id passed to the constructor with
                // pointsID[i], so the point ends up with its own ID.
                UserMapPoint point = new UserMapPoint(_id);
                point.Load(pointsID[i], pointsX[i], pointsY[i], pointsName[i], pointsIcon[i]);
                _points.Add(point);
            }

            pLength = linesID.Count;
            for (int i = 0; i < pLength; i++)
            {
                UserMapLine line = new UserMapLine(_id);
                line.Load(linesID[i], linesXYs[i], linesName[i]);
                _lines.Add(line);
            }

        }

        return result;
    }

    /// <summary>
    /// Loads a map through a view lookup that uses the caller's key instead of _userID. When
    /// permission comes back 0 and isAdmin is false, it returns true but loads nothing and sets
    /// AdminStatus false. For example, permission 0 with isAdmin false gives true, empty Points and
    /// Lines, and, on a fresh instance, a null Name. Callers must therefore check AdminStatus as
    /// well as the return value. _accessKey is not set here.
    /// </summary>
    public bool GetDetailsByID(int id, String key, bool isAdmin)
    {
        String name, description;
        int permission, access;
        DateTime lastModified;

        List<int> pointsID;
        List<int> pointsIcon;
        List<double> pointsX;
        List<double> pointsY;
        List<String> pointsName;

        List<int> linesID;
        List<Point[]> linesXYs;
        List<String> linesName;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result;
        try
        {
            result = Access.GetMyMapViewByID(
                id, key, out permission, out name, out description, out access, out lastModified,
                out pointsID, out pointsIcon , out pointsX, out pointsY, out pointsName,
                out linesID, out linesName, out linesXYs);
        }
        finally
        {
            ssDataAccessManager.ReleaseDataAccess(Access);
        }

        if (result)
        {
            if (permission == 0 && !isAdmin)
            {
                _adminStatus = false;
                return true;
            }

            // Reached when permission is non-zero or isAdmin is true; either one grants full
            // details.
            _adminStatus = true;
            _id = id;
            _name = name;
            _description = description;
            _access = (UserMapAccess)access;
            _lastModified = lastModified;

            int pLength = pointsID.Count;
            for (int i = 0; i < pLength; i++)
            {
                UserMapPoint point = new UserMapPoint(_id);
                point.Load(pointsID[i], pointsX[i], pointsY[i], pointsName[i], pointsIcon[i]);
                _points.Add(point);
            }

            pLength = linesID.Count;
            for (int i = 0; i < pLength; i++)
            {
                UserMapLine line = new UserMapLine(_id);
                line.Load(linesID[i], linesXYs[i], linesName[i]);
                _lines.Add(line);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the data layer's result unchanged. This instance's fields and lists stay as they
    /// were, even on success.
    /// </summary>
    public bool DeleteByID(int id)
    {
        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.DeleteMyMapByID(id, _userID);
        ssDataAccessManager.ReleaseDataAccess(Access);

        return result;
    }

    /// <summary>
    /// Maps the access string exactly as Create does and returns false for any other spelling
    /// before touching the database. The fields, including _id taken from the id argument, change
    /// only when UpdateMyMap reports success.
    /// </summary>
    public bool Update(int id, String name, String description, String access, DateTime lastModified)
    {
        UserMapAccess accessn;

        if (access == "public")
        {
            accessn = UserMapAccess.Public;
        }
        else if (access == "shared")
        {
            accessn = UserMapAccess.Shared;
        }
        else if (access == "private")
        {
            accessn = UserMapAccess.Private;
        }
        else
        {
            return false;
        }

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.UpdateMyMap(id, _userID, _userEmail, name, description, (int)accessn, lastModified);
        ssDataAccessManager.ReleaseDataAccess(Access);

        if (result)
        {
            _id = id;
            _name = name;
            _description = description;
            _access = accessn;
            _lastModified = lastModified;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Loads a map for export by id alone, without _userID or a key, and sets AdminStatus true on
    /// success. Points and lines are loaded with descriptions but no IDs of their own, so each
    /// child's ID stays the map id given to its constructor. _access and _accessKey are not
    /// touched, so a fresh instance keeps Private and null.
    /// </summary>
    public bool Export(int id)
    {
        String name;
        String description;
        DateTime lastModified;

        List<String> pointsName;
        List<String> pointsDesc;
        List<double> pointsX;
        List<double> pointsY;

        List<String> linesName;
        List<String> linesDesc;
        List<Point[]> linesXYs;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMapExportByID(
            id, out name, out description, out lastModified,
            out pointsX, out pointsY, out pointsName, out pointsDesc,
            out linesName, out linesDesc, out linesXYs);
        ssDataAccessManager.ReleaseDataAccess(Access);

        if (result)
        {
            _adminStatus = true;
            _id = id;
            _name = name;
            _description = description;
            _lastModified = lastModified;

            int pLength = pointsName.Count;
            for (int i = 0; i < pLength; i++)
            {
                UserMapPoint point = new UserMapPoint(_id);
                point.Load(pointsX[i], pointsY[i], pointsName[i], pointsDesc[i]);
                _points.Add(point);
            }

            pLength = linesName.Count;
            for (int i = 0; i < pLength; i++)
            {
                UserMapLine line = new UserMapLine(_id);
                line.Load(linesXYs[i], linesName[i], linesDesc[i]);
                _lines.Add(line);
            }
        }
        return result;
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Returns an empty array when GetMyMaps reports failure. Each entry comes from the
    /// parameterless constructor, so it has no points or lines and _userID 0. An access byte of 2,
    /// for example, casts to Public.
    /// </summary>
    public static UserMap[] GetAll(int userId)
    {
        List<UserMap> R = new List<UserMap>();

        List<int> ids;
        List<byte> accesses;
        List<String> names;

        ssDataAccess Access = ssDataAccessManager.GetDataAccess();
        bool result = Access.GetMyMaps(userId, out ids, out names, out accesses);
        ssDataAccessManager.ReleaseDataAccess(Access);

        if (result)
        {
            int length = ids.Count;
            for (int i = 0; i < length; i++)
            {
                UserMap map = new UserMap();
                map.ID = ids[i];
                map.Name = names[i];
                map.Access = (UserMapAccess)accesses[i];
                R.Add(map);
            }
        }

        return R.ToArray();
    }

    #endregion
}

}
