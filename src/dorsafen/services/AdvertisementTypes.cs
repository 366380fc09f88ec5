/*
 * Seven named codes numbered 1 to 7 in hex literals. None is zero, so default(AdvertisementTypes)
 * matches no name.
 */
using dorsafen.api.mymap;

using Support.config;
namespace dorsafen.services {
    public enum AdvertisementTypes {
        SearchUpType = 0x01,
        LeftPanelBanner = 0x02,
        KeywordCloud = 0x03,
        CatalogDesc = 0x04,
        CatalogFlag = 0x05,
        CatalogType = 0x06,
        LeftPanelTextLink = 0x07,
    }
}
