/*
 * Loads, edits and saves advertising records attached to points of interest, and keeps
 * process-wide static lists of current ads. The static constructor fills those lists through
 * SyncData on first use. An instance starts empty or is loaded by POI guid or ad id; the toggle
 * methods then flip entries in the type array and hold payloads, and CommitAd writes the record
 * and its per-type extras before refreshing the lists. getLeftPanelAds and Delete query the data
 * layer directly, without an instance, and each method returns its data-access object to
 * ssDataAccessManager at its end.
 */
using System;
using System.Collections.Generic;

using Support.dal;

namespace dorsafen.services
{
    public class Advertisement
    {
        #region Private fields

        /// <summary>
        /// Stays 0 for a new ad until CommitAd. updateAdsDetails receives this field by reference,
        /// so it can write the stored id back.
        /// </summary>
        private int _id; // id

        private string _POIId; // guid

        private string _POIName;

        private string _POIAddress;

        private string _POIPhone;

        private string _POIEmail;

        private string _clientName;

        private string _clientContacts;

        private string _note;

        /// <summary>
        /// Holds one flag per ssDataAccess.ADS_TYPES entry, indexed by casting the enum. The
        /// default constructor sizes it to COUNT, and loading details replaces it with the stored
        /// array.
        /// </summary>
        private bool[] _types;

        #region CATALOG_FLAG

        /// <summary>
        /// Holds image bytes until CommitAd uploads them; null means nothing is uploaded.
        /// </summary>
        private byte[] _catalogFlagAdImage;

        #endregion

        #region CATALOG_TYPE

        /// <summary>
        /// Holds the raw value from CatalogTypeAd, which is passed unchanged to addAdsCatalogType
        /// on commit. Loading never sets it.
        /// </summary>
        private string _catalogTypeAdValue;

        private string[][] _catalogType; // [x]<rubric_id,include_subtree>

        #endregion

        #region LEFT_PANEL_TEXT_LINK

        private AdsTextLinkItem _leftPanelTextLink;

        #endregion

        #region LEFT_PANEL_BANNER

        private AdsBannerItem _leftPanelBanner;

        #endregion

        #endregion

        #region Static fields

        /// <summary>
        /// These static lists are shared across the process and filled by SyncData. CatalogFlag in
        /// particular is rebuilt as a new list on every sync.
        /// </summary>
        public static List<Guid> SearchUpAds;

        public static List<Guid> CatalogDesc;

        public static List<AdsFlagItem> CatalogFlag;

        public static string[][] CatalogTypes;

        public static AdsTextLinkItem[] TextLinkAds;

        #endregion

        #region Static constructors

        /// <summary>
        /// Runs once, before the first use of any static member or the first instance is created.
        /// If SyncData throws here, later uses of the type fail with TypeInitializationException.
        /// </summary>
        static Advertisement()
        {
            SyncData();
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Refills every cached list from the data layer. The static constructor and a successful
        /// CommitAd call it, but Delete does not.
        /// </summary>
        public static void SyncData()
        {
            ssDataAccess da = ssDataAccessManager.GetDataAccess();

            da.getAdsSearchUp(out SearchUpAds);
            da.getAdsCatalogDesc(out CatalogDesc);

            List<int> catalogFlagIDs;
            List<Guid> catalogFlagPOIIds;
            // Ad ids and POI guids come back as two parallel lists and are paired by index, so the
            // guid list must be at least as long as the id list.
            da.getAdsCatalogFlag(out catalogFlagIDs, out catalogFlagPOIIds);
            CatalogFlag = new List<AdsFlagItem>();
            for(int i = 0; i < catalogFlagIDs.Count; i++)
                CatalogFlag.Add(new AdsFlagItem(catalogFlagIDs[i], catalogFlagPOIIds[i]));

            CatalogTypes = da.getAdsCatalogType();
            
            ssDataAccessManager.ReleaseDataAccess(da);
        }
        
        #region GetLeftPanelAds

        /// <summary>
        /// Chooses which tab flag to pass from tabId, then fetches the text links and banners for
        /// that tab into new arrays. No instance state is touched.
        /// </summary>
        public static void getLeftPanelAds(int tabId, out AdsTextLinkItem[] textLinks, out AdsBannerItem[] banners)
        {
            bool catalogTabId, mainTabId, busTabId, kkTabId, selectedObjsTabId, routesTabId;
            catalogTabId = mainTabId = busTabId = kkTabId = selectedObjsTabId = routesTabId = false;
            List<int> textLinkId;
            List<string> href;
            List<string> text;
            List<string> extraText;
            List<int> bannerId;
            List<string> fileType;
            List<int> bannerHeight;
            List<int> bannerWidth;
            List<string> bannerLink;
            ssDataAccess da;

            // Tab ids 8 to 11 all count as the main tab. Any id not listed leaves every flag
            // false, and both queries then run with all flags off.
            switch(tabId)
            {
                case 1: busTabId = true; break;
                case 3: kkTabId = true; break;
                case 5: routesTabId = true; break;
                case 6: catalogTabId = true; break;
                case 8: case 9: case 10: case 11:
                    mainTabId = true; break;
                case 12: selectedObjsTabId = true; break;
                default: break;
            }

            da = ssDataAccessManager.GetDataAccess();            
            da.getAdsTextLink(catalogTabId, mainTabId, kkTabId, routesTabId, selectedObjsTabId, busTabId, out textLinkId, out href, out text, out extraText);
            // The lists are paired by index, so the text, href and extra lists must be at least as
            // long as the id list.
            textLinks = new AdsTextLinkItem[textLinkId.Count];
            for(int i = 0; i < textLinkId.Count; i++)
                textLinks[i] = new AdsTextLinkItem(textLinkId[i], text[i], href[i], extraText[i]);

            da.getAdsBanner(catalogTabId, mainTabId, kkTabId, routesTabId, selectedObjsTabId, busTabId, out bannerId, out fileType, out bannerHeight, out bannerWidth, out bannerLink);
            banners = new AdsBannerItem[bannerId.Count];
            for(int i = 0; i < bannerId.Count; i++)
                banners[i] = new AdsBannerItem(bannerId[i], fileType[i], bannerWidth[i], bannerHeight[i], bannerLink[i]);

            ssDataAccessManager.ReleaseDataAccess(da);            
        }
        #endregion
        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
        }

        public string POIId
        {
            get { return _POIId; }
            set { _POIId = value; }
        }

        public string POIName
        {
            get { return _POIName; }
        }

        public string POIAddress
        {
            get { return _POIAddress; }
        }

        public string POIPhone
        {
            get { return _POIPhone; }
        }

        public string POIEmail
        {
            get { return _POIEmail; }
        }

        public string ClientName
        {
            get { return _clientName; }
            set { _clientName = value; }
        }

        public string ClientContacts
        {
            get { return _clientContacts; }
            set { _clientContacts = value; }
        }

        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        public bool[] Types
        {
            get { return _types; }
        }

        public string[][] CatalogType
        {
            get { return _catalogType; }
        }

        public AdsTextLinkItem LeftPanelTextLink
        {
            get { return _leftPanelTextLink; }
        }

        public AdsBannerItem LeftPanelBanner
        {
            get { return _leftPanelBanner; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Allocates the flag array so the toggle methods can index it before anything is loaded.
        /// </summary>
        public Advertisement()
        {
            _types = new bool[(int)ssDataAccess.ADS_TYPES.COUNT];
        }

        /// <summary>
        /// Copies the POI fields only when the guid lookup succeeds. Details are loaded whenever
        /// the returned id is not -1, even if ok was false.
        /// </summary>
        public Advertisement(string poiId) : this()
        {
            ssDataAccess da = ssDataAccessManager.GetDataAccess();
            string name, address, phone, email;
            int id;
            bool ok = da.getAdsPOIByGuid(poiId, out name, out address, out phone, out email, out id);
            ssDataAccessManager.ReleaseDataAccess(da);

            if(ok)
            {
                this._id = id;
                this._POIName = name;
                this._POIAddress = address;
                this._POIPhone = phone;
                this._POIEmail = email;
                this._POIId = poiId;
            }

            if(id != -1)
                GetAdsDetails(id);
        }
        
        /// <summary>
        /// Unlike the guid overload, this one always loads details for the given id, even when the
        /// POI lookup fails.
        /// </summary>
        public Advertisement(int id) : this()
        {
            ssDataAccess da = ssDataAccessManager.GetDataAccess();
            string name, address, phone, email, poiId;
            bool ok = da.getAdsPOIById(id, out name, out address, out phone, out email, out poiId);
            ssDataAccessManager.ReleaseDataAccess(da);

            if(ok)
            {
                this._id = id;
                this._POIName = name;
                this._POIAddress = address;
                this._POIPhone = phone;
                this._POIEmail = email;
                this._POIId = poiId;
            }

            GetAdsDetails(id);
        }

        /// <summary>
        /// Loads the client fields and type flags, then fetches extra data only for the types that
        /// are switched on. One data-access object is held across all these queries and released
        /// once at the end.
        /// </summary>
        private void GetAdsDetails(int id)
        {            
            ssDataAccess da = ssDataAccessManager.GetDataAccess();
            string clientName, clientContacts, note;
            bool[] types;
            bool ok = da.getAdsDetails(id, out clientName, out clientContacts, out note, out types);
            if(ok)
            {
                this._id = id;
                this._clientName = clientName;
                this._clientContacts = clientContacts;
                this._note = note;
                this._types = types;

                // Rubric ids and include-subtree values arrive as two lists and are turned into
                // [rubric, includeSubtree] pairs, so the second list must be at least as long as
                // the first.
                if(types[(int)ssDataAccess.ADS_TYPES.CATALOG_TYPE])
                {
                    List<string> rubricsList, includeSubtreeList;
                    ok = da.getAdsCatalogType(this._id, out rubricsList, out includeSubtreeList);
                    this._catalogType = new string[rubricsList.Count][];                    
                    for(int i=0; i<rubricsList.Count; i++)
                    {
                        this._catalogType[i] = new string[2];
                        this._catalogType[i][0] = rubricsList[i];
                        this._catalogType[i][1] = includeSubtreeList[i];
                    }
                }
                if(types[(int)ssDataAccess.ADS_TYPES.LEFTPANEL_TEXT_LINK])
                {
                    string linkHref, linkText, extraText;
                    bool isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab;
                    // The out order of the tab flags here differs from AdsTextLinkItem's parameter
                    // order, so keep each variable in its own slot when editing either call.
                    ok = da.getAdsTextLink(this._id, out linkHref, out linkText, out extraText, out isInCatalogTab, out isInMainTab,
                        out isInMyMapsTab, out isInRoutesTab, out isInSelectedObjsTab, out isInBusTab);
                    if(ok)
                    {
                        // Passes id 0, so the loaded item never carries its own row id.
                        this._leftPanelTextLink = new AdsTextLinkItem(0, linkText, linkHref, extraText, isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab);                        
                    }
                }
                // Reads this._types, which was just set to types, so this is the same check as on
                // the flags above.
                if(this._types[(int)ssDataAccess.ADS_TYPES.LEFTPANEL_BANNER])
                {
                    int bannerHeight, bannerWidth;
                    string bannerLink;
                    bool isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab;
                    ok = da.getAdsBanner(this._id, out bannerLink, out bannerHeight, out bannerWidth, out isInCatalogTab, out isInMainTab,
                        out isInMyMapsTab, out isInRoutesTab, out isInSelectedObjsTab, out isInBusTab);
                    if(ok)
                    {
                        // This overload stores no file content or file type, so a later CommitAd
                        // re-adds the banner but uploads no file unless LeftPanelBannerAd supplied
                        // one.
                        this._leftPanelBanner = new AdsBannerItem(bannerLink, bannerWidth, bannerHeight, isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab);
                    }
                }
            }
            ssDataAccessManager.ReleaseDataAccess(da);
        }

        #endregion

        #region Public methods

        #region SEARCH_UP

        /// <summary>
        /// Each toggle in this region only flips its own flag in _types and always returns true.
        /// Nothing is saved until CommitAd.
        /// </summary>
        public bool SearchUpAd(bool status)
        {
            _types[(int)ssDataAccess.ADS_TYPES.SEARCH_UP] = status;
            return true;
        }

        #endregion

        #region KEYWORD_CLOUD

        public bool KeywordCloudAd(bool status)
        {
            _types[(int)ssDataAccess.ADS_TYPES.KEYWORD_CLOUD] = status;
            return true;
        }

        #endregion

        #region CATALOG_DESC

        public bool CatalogDescAd(bool status)
        {
            _types[(int)ssDataAccess.ADS_TYPES.CATALOG_DESC] = status;
            return true;
        }

        #endregion

        #region CATALOG_FLAG

        public bool CatalogFlagAd(bool status)
        {
            _types[(int)ssDataAccess.ADS_TYPES.CATALOG_FLAG] = status;
            return true;
        }

        /// <summary>
        /// Keeps the image for CommitAd, which uploads it only while the flag is on. Passing null
        /// means no upload happens.
        /// </summary>
        public bool CatalogFlagAd(bool status, byte[] img)
        {
            int type = (int)ssDataAccess.ADS_TYPES.CATALOG_FLAG;
            _types[type] = status;
            _catalogFlagAdImage = img;
            return true;
        }

        #endregion

        #region CATALOG_TYPE

        public bool CatalogTypeAd(bool status)
        {
            int type = (int)ssDataAccess.ADS_TYPES.CATALOG_TYPE;
            _types[type] = status;            
            return true;
        }

        /// <summary>
        /// Stores catalogTypes exactly as given; it is sent unparsed on commit.
        /// </summary>
        public bool CatalogTypeAd(bool status, string catalogTypes)
        {
            int type = (int)ssDataAccess.ADS_TYPES.CATALOG_TYPE;
            _types[type] = status;
            _catalogTypeAdValue = catalogTypes;
            return true;
        }

        #endregion

        #region LEFT_PANEL_TEXT_LINK

        public bool LeftPanelTextLinkAd(bool status)
        {
            int type = (int)ssDataAccess.ADS_TYPES.LEFTPANEL_TEXT_LINK;
            _types[type] = status;
            return true;
        }

        /// <summary>
        /// Replaces any loaded text link with a new item whose ID is 0. The parameter order differs
        /// from the constructor's, so the tab flags are reordered in the call.
        /// </summary>
        public bool LeftPanelTextLinkAd(bool status, string href, string value, string extra, bool isInCatalogTab, bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, 
            bool isInSelectedObjsTab, bool isInBusTab)
        {
            int type = (int)ssDataAccess.ADS_TYPES.LEFTPANEL_TEXT_LINK;
            this._leftPanelTextLink = new AdsTextLinkItem(value, href, extra, isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab);
            _types[type] = status;
            return true;
        }

        #endregion

        #region LEFT_PAENL_BANNER
        public bool LeftPanelBannerAd(bool status)
        {
            int type = (int)ssDataAccess.ADS_TYPES.LEFTPANEL_BANNER;
            _types[type] = status;
            return true;
        }

        /// <summary>
        /// Keeps the file bytes and file type in the banner item, and CommitAd sends both only
        /// while the banner flag is on.
        /// </summary>
        public bool LeftPanelBannerAd(bool status, byte[] fileContent, string fileType, string bannerLink, int width, int height, bool isInCatalogTab, 
            bool isInMainTab, bool isInMyMapsTab, bool isInRoutesTab, bool isInSelectedObjsTab, bool isInBusTab)
        {
            int type = (int)ssDataAccess.ADS_TYPES.LEFTPANEL_BANNER;
            this._leftPanelBanner = new AdsBannerItem(fileContent, fileType, bannerLink, width, height, isInMainTab, isInRoutesTab, isInCatalogTab, isInSelectedObjsTab, isInMyMapsTab, isInBusTab);            
            _types[type] = status;
            return true;
        }
        #endregion

        #region CommitAd method
        /// <summary>
        /// Writes the main record first, because every later call uses the id it may fill in. Each
        /// per-type write runs whenever its flag is on, even if the main update returned false, and
        /// its result is ignored. Only the main result is returned, and it decides whether SyncData
        /// runs.
        /// </summary>
        public bool CommitAd()
        {            
            ssDataAccess da = ssDataAccessManager.GetDataAccess();
            
            bool ok = da.updateAdsDetails(ref _id, _POIId, _clientName, _clientContacts, _note, _types);

            // The catalog flag image is always sent with the content type image/jpg.
            if(_types[(int)ssDataAccess.ADS_TYPES.CATALOG_FLAG] && _catalogFlagAdImage != null)
                da.addAdsFile(_id, (int)ssDataAccess.ADS_TYPES.CATALOG_FLAG, _catalogFlagAdImage, "image/jpg");

            if(_types[(int)ssDataAccess.ADS_TYPES.CATALOG_TYPE])
            {
                da.addAdsCatalogType(_id, _catalogTypeAdValue);
            }

            // Whenever this flag is on, _leftPanelTextLink must already be set, either by loading
            // or by the long overload, because its members are read directly here.
            if(_types[(int)ssDataAccess.ADS_TYPES.LEFTPANEL_TEXT_LINK])
            {
                da.addAdsTextLink(_id, _leftPanelTextLink.LinkHref, _leftPanelTextLink.LinkText, _leftPanelTextLink.ExtraText, _leftPanelTextLink.IsInCatalogTab, _leftPanelTextLink.IsInMainTab, 
                    _leftPanelTextLink.IsInMyMapsTab, _leftPanelTextLink.IsInRoutesTab, _leftPanelTextLink.IsInSelectedObjsTab, _leftPanelTextLink.IsInBusTab);
            }

            // Whenever this flag is on, _leftPanelBanner must already be set, because its members
            // are read directly here.
            if(_types[(int)ssDataAccess.ADS_TYPES.LEFTPANEL_BANNER])
            {
                da.addAdsBanner(_id, _leftPanelBanner.BannerLink, _leftPanelBanner.Height, _leftPanelBanner.Width, _leftPanelBanner.IsInCatalogTab, _leftPanelBanner.IsInMainTab,                     
                    _leftPanelBanner.IsInMyMapsTab, _leftPanelBanner.IsInRoutesTab, _leftPanelBanner.IsInSelectedObjsTab, _leftPanelBanner.IsInBusTab);
                // Banners loaded from storage have no file content, so committing them sends only
                // the link, size and tab flags.
                if(_leftPanelBanner.FileContent != null)
                {
                    da.addAdsFile(_id, (int)ssDataAccess.ADS_TYPES.LEFTPANEL_BANNER, _leftPanelBanner.FileContent, _leftPanelBanner.FileType);
                }
            }
            
            ssDataAccessManager.ReleaseDataAccess(da);
            
            // The cached lists are refreshed only after the main update succeeds.
            if(ok)
                SyncData();

            return ok;
        }
        #endregion

        #region Delete method
        /// <summary>
        /// Removes an ad by id without an instance and without calling SyncData, so the static
        /// lists keep the deleted ad until the next refresh.
        /// </summary>
        public static bool Delete(int id)
        {            
            ssDataAccess da = ssDataAccessManager.GetDataAccess();
            bool ok = da.deleteAds(id);            
            ssDataAccessManager.ReleaseDataAccess(da);

            return ok;
        }
        #endregion

        #endregion        
    }

    /// <summary>
    /// Pairs an ad id with its POI guid; SyncData builds one of these per catalog-flag row.
    /// </summary>
    public class AdsFlagItem
    {
        public int AdsId { get; set; }
        public Guid POIId { get; set; }

        public AdsFlagItem(int adsId, Guid poiId)
        {
            this.AdsId = adsId;
            this.POIId = poiId;
        }
    }

    /// <summary>
    /// Holds a text-link payload. The tab flags stay false and ID stays 0 unless the chosen
    /// constructor sets them.
    /// </summary>
    public class AdsTextLinkItem
    {
        public int ID { get; set; }
        public string LinkText { get; set; }
        public string LinkHref { get; set; }
        public string ExtraText { get; set; }
        public bool IsInMainTab { get; set; }
        public bool IsInRoutesTab { get; set; }
        public bool IsInCatalogTab { get; set; }
        public bool IsInSelectedObjsTab { get; set; }
        public bool IsInMyMapsTab { get; set; }
        public bool IsInBusTab { get; set; }
        
        public AdsTextLinkItem(int id, string linkText, string linkHref, string extraText, bool isInMainTab, bool isInRoutesTab, bool isInCatalogTab, 
            bool isInSelectedObjsTab, bool isInMyMapsTab, bool isInBusTab)
        {
            this.ID = id;
            this.LinkHref = linkHref;
            this.LinkText = linkText;
            this.ExtraText = extraText;
            this.IsInCatalogTab = isInCatalogTab;
            this.IsInMainTab = isInMainTab;
            this.IsInMyMapsTab = isInMyMapsTab;
            this.IsInRoutesTab = isInRoutesTab;
            this.IsInSelectedObjsTab = isInSelectedObjsTab;
            this.IsInBusTab = isInBusTab;
        }

        /// <summary>
        /// Used for the list results in getLeftPanelAds; the tab flags are left false.
        /// </summary>
        public AdsTextLinkItem(int id, string linkText, string linkHref, string extraText)
        {
            this.ID = id;
            this.LinkHref = linkHref;
            this.LinkText = linkText;
            this.ExtraText = extraText;
        }
        public AdsTextLinkItem(string linkText, string linkHref, string extraText, bool isInMainTab, bool isInRoutesTab, bool isInCatalogTab,
            bool isInSelectedObjsTab, bool isInMyMapsTab, bool isInBusTab)
        {            
            this.LinkHref = linkHref;
            this.LinkText = linkText;
            this.ExtraText = extraText;
            this.IsInCatalogTab = isInCatalogTab;
            this.IsInMainTab = isInMainTab;
            this.IsInMyMapsTab = isInMyMapsTab;
            this.IsInRoutesTab = isInRoutesTab;
            this.IsInSelectedObjsTab = isInSelectedObjsTab;
            this.IsInBusTab = isInBusTab;
        }
    }

    /// <summary>
    /// Holds a banner payload. Only the first constructor fills FileContent, which CommitAd checks
    /// before uploading a file.
    /// </summary>
    public class AdsBannerItem
    {
        public int ID { get; set; }
        public string FileType { get; set; }
        public byte[] FileContent { get; set; }
        public string BannerLink { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public bool IsInMainTab { get; set; }
        public bool IsInRoutesTab { get; set; }
        public bool IsInCatalogTab { get; set; }
        public bool IsInSelectedObjsTab { get; set; }
        public bool IsInMyMapsTab { get; set; }
        public bool IsInBusTab { get; set; }

        public AdsBannerItem(byte[] fileContent, string fileType, string bannerLink, int width, int height, bool isInMainTab, bool isInRoutesTab, bool isInCatalogTab, 
            bool isInSelectedObjsTab, bool isInMyMapsTab, bool isInBusTab)
        {
            this.FileContent = fileContent;
            this.FileType = fileType;
            this.BannerLink = bannerLink;
            this.Width = width;
            this.Height = height;
            this.IsInCatalogTab = isInCatalogTab;
            this.IsInMainTab = isInMainTab;
            this.IsInMyMapsTab = isInMyMapsTab;
            this.IsInRoutesTab = isInRoutesTab;
            this.IsInSelectedObjsTab = isInSelectedObjsTab;
            this.IsInBusTab = isInBusTab;
            
        }
        public AdsBannerItem(string bannerLink, int width, int height, bool isInMainTab, bool isInRoutesTab, bool isInCatalogTab, 
            bool isInSelectedObjsTab, bool isInMyMapsTab, bool isInBusTab)
        {            
            this.BannerLink = bannerLink;
            this.Width = width;
            this.Height = height;
            this.IsInCatalogTab = isInCatalogTab;
            this.IsInMainTab = isInMainTab;
            this.IsInMyMapsTab = isInMyMapsTab;
            this.IsInRoutesTab = isInRoutesTab;
            this.IsInSelectedObjsTab = isInSelectedObjsTab;
            this.IsInBusTab = isInBusTab;

        }
        /// <summary>
        /// Leaves FileContent null and all tab flags false.
        /// </summary>
        public AdsBannerItem(int id, string bannerLink, int width, int height, string bannerType)
        {
            this.ID = id;
            this.BannerLink = bannerLink;
            this.Width = width;
            this.Height = height;
            this.FileType = bannerType;
        }
    }
}
