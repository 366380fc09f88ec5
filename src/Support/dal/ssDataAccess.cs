/*
 * Abstract contract for the data layer; concrete implementations are supplied elsewhere. Callers
 * here get an instance from ssDataAccessManager.GetDataAccess and hand it back with
 * ReleaseDataAccess. Most members report success as a bool and return data through out parameters,
 * and groups of out lists are read together by a shared index. Its areas are pictures, problem
 * reports and feedback with per-IP counting, user maps with points and lines, per-language news
 * and keyword cloud, advertisements, and buildings.
 */
namespace Support.dal
{
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;

    public abstract class ssDataAccess
    {
        /// <summary>
        /// Kinds of advertisement; the numbers are those the data layer stores and the ad file URLs carry.
        /// </summary>
        public enum ADS_TYPES
        {
            /// <summary>
            /// Values start at 1, so 0 names no kind; COUNT is 8, one past LEFTPANEL_TEXT_LINK.
            /// </summary>
            SEARCH_UP = 1, LEFTPANEL_BANNER = 2, KEYWORD_CLOUD = 3, CATALOG_DESC = 4, CATALOG_FLAG = 5, CATALOG_TYPE = 6, LEFTPANEL_TEXT_LINK = 7, COUNT = 8
        }

        /// <summary>
        /// A plain stored number that nothing in this class changes.
        /// </summary>
        private int lActiveClients;
        public int ActiveClients
        {
            get
            {
                return this.lActiveClients;
            }
            set
            {
                this.lActiveClients = value;
            }
        }

        /// <summary>
        /// Picture lookups come in overloads by Guid with a type string, by int id, by coordinates,
        /// and by a thumbnail guid string.
        /// </summary>
        public abstract byte[] GetPictureBytes(Guid PID, string PType);
        public abstract byte[] GetPOIPictureBytes(int ID);
        public abstract byte[] GetPOIPictureBytes(double x, double y);
        public abstract byte[] GetPOIThumbnailBytes(string guid);
        /// <summary>
        /// CFeedback compares this count with its limit of 100 to decide IPLimit.
        /// </summary>
        public abstract int GetReportIPCount(string ip);
        public abstract bool AddProblemReport(string ip, string msg, double x, double y, DateTime dt);
        /// <summary>
        /// Success is the bool; the report fields come back through the out parameters.
        /// </summary>
        public abstract bool GetProblemReportByID(int id, out string ip, out string msg, out double x, out double y, out DateTime dt);
        public abstract bool AddNewPOI(string name, string description, string address, string contactInfo);
        public abstract bool AddNewPOI(double x, double y, string name, string description, string address, string contactInfo);
        public abstract void LogPOIView(Guid id, string ip, DateTime dt);
        /// <summary>
        /// CFeedback passes its stored fields and construction time and returns this bool as its
        /// save result.
        /// </summary>
        public abstract bool AddFeedback(int id, string ip, string name, string email, string msg, DateTime dt);
        public abstract int[] GetPOIPictureIds(string poi_geoID);
        /// <summary>
        /// Returns an int rather than a success flag.
        /// </summary>
        public abstract int AddNewMyMap(int userId, string userEmail, string name, string dsc, int access, DateTime lastModified);
        /// <summary>
        /// Points come back as five lists (ids, icons, Xs, Ys, names) and lines as three (ids,
        /// names, node arrays), each group read by a shared index.
        /// </summary>
        public abstract bool GetMyMapByID(int ID, int userId, out string name, out string dsc, out int access, out string accessKey, out DateTime lastModified, out List<int> pointIDs, out List<int> pointIcons, out List<double> pointXs, out List<double> pointYs, out List<string> pointNames, out List<int> lineIDs, out List<string> lineNames, out List<System.Drawing.Point[]> lineNodes);
        public abstract bool UpdateMyMap(int id, int userId, string userEmail, string name, string description, int access, DateTime lastModified);
        public abstract bool DeleteMyMapByID(int id, int userId);
        public abstract bool GetMyMaps(int userId, out List<int> ids, out List<string> names, out List<byte> accesses);
        /// <summary>
        /// The new point's id comes back through the out parameter.
        /// </summary>
        public abstract bool AddMyMapPoint(double x, double y, string name, string description, int mapId, int userId, string userEmail, DateTime lastModified, int icon, out int id);
        public abstract bool GetMyMapPointByID(int id, int userId, out string name, out string description);
        public abstract bool DeleteMyMapPoint(int id, int userId, DateTime lastModified);
        public abstract bool UpdateMyMapPoint(int id, int userId, string userEmail, string name, string description, double x, double y, DateTime lastModified, int icon);
        /// <summary>
        /// Line coordinates are passed as strings x and y, not as numbers.
        /// </summary>
        public abstract bool AddMyMapLine(string x, string y, int mapId, int userId, string userEmail, DateTime lastModified, out int id);
        public abstract bool GetMyMapLineByID(int id, int userId, out string name, out string description);
        public abstract bool UpdateMyMapLine(int id, int userId, string userEmail, string name, string description, DateTime lastModified);
        public abstract bool DeleteMyMapLine(int id, int userId, DateTime lastModified);
        /// <summary>
        /// The caller passes a key instead of a user id; status reports the access outcome
        /// alongside the bool: 1 when the map may be viewed with that key (public, or shared and
        /// the key matches), 0 when not. The map's values are given back in both cases.
        /// </summary>
        public abstract bool GetMyMapViewByID(int ID, string key, out int status, out string name, out string dsc, out int access, out DateTime lastModified, out List<int> pointIDs, out List<int> pointIcons, out List<double> pointXs, out List<double> pointYs, out List<string> pointNames, out List<int> lineIDs, out List<string> lineNames, out List<System.Drawing.Point[]> lineNodes);
        /// <summary>
        /// These take a map id instead of a user id, in line with the view lookup above that uses a
        /// key.
        /// </summary>
        public abstract bool GetMyMapViewPointByID(int id, int mapId, out string name, out string description);
        public abstract bool GetMyMapViewLineByID(int id, int mapId, out string name, out string description);
        /// <summary>
        /// Returns three lists read by shared index; CNews.GetFirstNews builds one item per index
        /// and uses the result only when the bool is true.
        /// </summary>
        public abstract bool GetNewsForMapPanel(int langId, out List<int> id, out List<string> title, out List<DateTime> date);
        public abstract bool GetKeywordCloud(int langId, out string html);
        public abstract bool UpdateKeywordCloud(int langId, string html);

        public abstract bool getAdsPOIByGuid(string poiId, out string name, out string address, out string phone, out string email, out int id);
        public abstract bool getAdsPOIById(int adsId, out string name, out string address, out string phone, out string email, out string poiId);
        /// <summary>
        /// id is passed by ref so the implementation can give an id back; types carries one flag
        /// per position.
        /// </summary>
        public abstract bool updateAdsDetails(ref int id, string poiId, string clientName, string clientContacts, string note, bool[] types);
        public abstract bool getAdsDetails(int id, out string clientName, out string clientContacts, out string note, out bool[] types);
        
        //auto complete search ads poi        
        public abstract bool getAdsSearchUp(out List<Guid> poiId);

        //catalog ads poi desc
        public abstract bool getAdsCatalogDesc(out List<Guid> poiId);

        //catalog ads poi flag
        public abstract bool getAdsCatalogFlag(out List<int> adsId, out List<Guid> poiId);

        //plan and photo actions
        public abstract bool addAdsFile(int adsId, int adsType, byte[] fileContent, string fileType);
        /// <summary>
        /// adsType is an int, so ADS_TYPES values must be cast; the file type string travels with
        /// the bytes.
        /// </summary>
        public abstract bool getAdsFile(int adsId, int adsType, out byte[] fileContent, out string fileType);

        //catalog grouping
        public abstract bool addAdsCatalogType(int adsId, string data);
        /// <summary>
        /// Catalog ids and names are read by shared index.
        /// </summary>
        public abstract bool getAdsCatalogType(int adsId, out List<string> catalogId, out List<string> catalogName);
        /// <summary>
        /// This overload takes no id and returns a jagged array directly instead of a bool with out
        /// parameters.
        /// </summary>
        public abstract string[][] getAdsCatalogType();
        /// <summary>
        /// Unlike GetMyMapByID, this takes no user id and also returns point and line descriptions.
        /// </summary>
        public abstract bool GetMyMapExportByID(int ID, out string name, out string dsc, out DateTime lastModified, out List<double> pointXs, out List<double> pointYs, out List<string> pointNames, out List<string> pointDscs, out List<string> lineNames, out List<string> lineDscs, out List<System.Drawing.Point[]> lineNodes);

        //text link
        public abstract bool addAdsTextLink(int adsId, string linkHref, string linkText, string extraText, bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab);
        /// <summary>
        /// The single-ad overload returns the link and its per-tab flags for one adsId.
        /// </summary>
        public abstract bool getAdsTextLink(int adsId, out string linkHref, out string linkText, out string extraText, out bool isInCatalogTab, out bool isInMainTab, out bool isInMyMapsTab, out bool isInRoutesTab, out bool isInSelectedObjsTab, out bool isInBusTab);
        /// <summary>
        /// Here the tab flags are inputs that select links, and the four out lists are read by
        /// shared index.
        /// </summary>
        public abstract bool getAdsTextLink(bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab, out List<int> adsIds, out List<string> linkHrefs, out List<string> linkTexts, out List<string> extraTexts);

        //banner
        public abstract bool addAdsBanner(int adsId, string bannerLink, int height, int width, bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab);
        public abstract bool getAdsBanner(int adsId, out string bannerLink, out int height, out int width, out bool isInCatalogTab, out bool isInMainTab, out bool isInMyMapsTab, out bool isInRoutesTab, out bool isInSelectedObjsTab, out bool isInBusTab);
        /// <summary>
        /// The same tab selection as for text links, returning five lists read by shared index,
        /// including a type for each banner.
        /// </summary>
        public abstract bool getAdsBanner(bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab, out List<int> adsIds, out List<string> bannerLinks, out List<int> heights, out List<int> widths, out List<string> bannerTypes);

        //common method
        public abstract bool deleteAds(int adsId);


        /// <summary>
        /// Returns the list directly, with no success flag.
        /// </summary>
        public abstract List<DGL.MCT.TMS.Building> GetAllBuildings();
    }
}
