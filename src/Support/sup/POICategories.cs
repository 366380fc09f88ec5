namespace Support.sup
{
    /// <summary>
    /// POI types of the map that Validator names (POI_MainGIS groups: 2 lodging, 9 transport; 20
    /// populated places). Metro stations are transport POIs, so NAVIGATION is the transport type.
    /// </summary>
    public enum CategoryMap
    {
        HOTEL = 2,
        TRANSPORTATION = 9,
        NAVIGATION = 9,
        POPULATED_PLACE = 20
    }

    /// <summary> lodging subtypes (POI_MainGIS 0x0201..0x0203 hold no motel, so it comes next) </summary>
    public enum YelpenType
    {
        MOTEL = 4
    }

    /// <summary> lodging subtypes: sanatoria are the resorts (POI_MainGIS 0x0203) </summary>
    public enum LodgingType
    {
        SANATORIUM = 3
    }

    /// <summary> transport subtypes: bus stops and stations (POI_MainGIS 0x0901) </summary>
    public enum TransportationType
    {
        CAR_RELATED = 1
    }

    public enum NavigationType
    {
        METRO = 2
    }

    /// <summary> subtypes of the populated places (type 20) </summary>
    public enum PopulatedPlaceType
    {
        COUNTRY = 1,
        DISTRICT = 2,
        REGIONAL_CITY = 3,
        TOWN = 4,
        REGIONAL_TOWN = 5,
        SETTLEMENT = 6,
        VILLAGE = 7,
        REGIONAL_VILLAGE = 8,
        HEALTH_RESORT = 9,
        HOUSING_ESTATE = 10
    }
}
