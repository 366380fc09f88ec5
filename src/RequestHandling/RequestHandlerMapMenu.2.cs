/*
 * Text helpers join a house number and a name in either order, turning single and double quotes
 * into spaces, and pick the first non-empty of three strings. Three static comparison methods
 * order PTR values by the integer in Name_az, Name_ru or Name_en, and their signature fits
 * List.Sort.
 */
#region Using

using System;
using System.Data.SqlClient;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


using Support;
using Support.dal;
using Support.config;
using Support.bll.graphics3;

using DGL.MCT.TMS;

#endregion

namespace RequestHandling {
public sealed partial class RequestHandlerMapMenu : RequestHandlerBase, IHttpHandler, System.Web.SessionState.IRequiresSessionState {

    /// <summary>
    /// Returns "house, name". For example, "12 " and "Park 'A'" are trimmed and joined to "12, Park
    /// 'A'", then quotes become spaces, giving "12, Park  A ". A null or empty part is dropped
    /// along with the comma.
    /// </summary>
    private string FormatAddressPlusName(string HouseNumber, string Name)
    {
        if (string.IsNullOrEmpty(Name))
        {
            if (string.IsNullOrEmpty(HouseNumber))
            {
                return "";
            }
            else
            {
                return HouseNumber.Trim();
            }
        }
        else
        {
            if (string.IsNullOrEmpty(HouseNumber))
            {
                return Name.Trim().Replace("'", " ").Replace("\"", " ");
            }
            else
            {
                return (HouseNumber.Trim() + ", " + Name.Trim()).Replace("'", " ").Replace("\"", " ");
            }
        }
    }

    /// <summary>
    /// Mirror of FormatAddressPlusName with the name first: "Park" and "12" give "Park, 12".
    /// </summary>
    private string FormatNamePlusAddress(string HouseNumber, string Name)
    {
        if (string.IsNullOrEmpty(Name))
        {
            if (string.IsNullOrEmpty(HouseNumber))
            {
                return "";
            }
            else
            {
                return HouseNumber.Trim();
            }
        }
        else
        {
            if (string.IsNullOrEmpty(HouseNumber))
            {
                return Name.Trim().Replace("'", " ").Replace("\"", " ");
            }
            else
            {
                return Name.Trim().Replace("'", " ").Replace("\"", " ") + ", " + HouseNumber.Trim();
            }
        }
    }

    /// <summary>
    /// Null or empty gives ""; otherwise, for example, " O'Neil " becomes "O Neil".
    /// </summary>
    private string FormatStringForHtml(string S)
    {
        if (string.IsNullOrEmpty(S))
        {
            return "";
        }
        return S.Trim().Replace("'", " ").Replace("\"", " ");
    }

    /// <summary>
    /// Returns the first argument that is neither null nor empty, without trimming, so " " wins
    /// over a later value. (null, "", "x") gives "x". The ref arguments are never modified.
    /// </summary>
    private string FormatStringByPriority(ref string S1, ref string S2, ref string S3)
    {
        if (!string.IsNullOrEmpty(S1)) return S1;
        if (!string.IsNullOrEmpty(S2)) return S2;
        if (!string.IsNullOrEmpty(S3)) return S3;
        return "";
    }

    /// <summary>
    /// Compares by the integer value of Name_az. A value that does not parse has its last character
    /// dropped first, so "12a" counts as 12 and ties with "12" (result 0), and "9" sorts before
    /// "10". An empty name, or one still not numeric after dropping one character, throws.
    /// </summary>
    private static int CompareRoutesByNameAz(DGL.MCT.TMS.PTR p1, DGL.MCT.TMS.PTR p2)
    {
        int v1;
        if (!int.TryParse(p1.Name.Name_az, out v1))
        {
            v1 = int.Parse(p1.Name.Name_az.Substring(0, p1.Name.Name_az.Length-1));
        }
        int v2;
        if (!int.TryParse(p2.Name.Name_az, out v2))
        {
            v2 = int.Parse(p2.Name.Name_az.Substring(0, p2.Name.Name_az.Length - 1));
        }
        return v1.CompareTo(v2);
    }
    /// <summary>
    /// Same rule applied to Name_ru.
    /// </summary>
    private static int CompareRoutesByNameRu(DGL.MCT.TMS.PTR p1, DGL.MCT.TMS.PTR p2)
    {
        int v1;
        if (!int.TryParse(p1.Name.Name_ru, out v1))
        {
            v1 = int.Parse(p1.Name.Name_ru.Substring(0, p1.Name.Name_ru.Length - 1));
        }
        int v2;
        if (!int.TryParse(p2.Name.Name_ru, out v2))
        {
            v2 = int.Parse(p2.Name.Name_ru.Substring(0, p2.Name.Name_ru.Length - 1));
        }
        return v1.CompareTo(v2);
    }
    /// <summary>
    /// Same rule applied to Name_en.
    /// </summary>
    private static int CompareRoutesByNameEn(DGL.MCT.TMS.PTR p1, DGL.MCT.TMS.PTR p2)
    {
        int v1;
        if (!int.TryParse(p1.Name.Name_en, out v1))
        {
            v1 = int.Parse(p1.Name.Name_en.Substring(0, p1.Name.Name_en.Length - 1));
        }
        int v2;
        if (!int.TryParse(p2.Name.Name_en, out v2))
        {
            v2 = int.Parse(p2.Name.Name_en.Substring(0, p2.Name.Name_en.Length - 1));
        }
        return v1.CompareTo(v2);
    }
}

}
