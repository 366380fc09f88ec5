/*
 * Builds the display name of a point of interest from its category, subtype and the current
 * culture. Depending on these it puts a subtype label, a Metro prefix or a place-kind word before
 * or after the stored name. Category and subtype numbers are compared with enum values, and the
 * first rule that matches returns. Each result passes through the local FormatStringForHtml.
 */
using bwp.integration.culture;

namespace Support.sup
{
    public static class Validator
    {
        /// <summary>
        /// generates formatted POI name
        /// </summary>
        public static string GetPOIName(int type, int subtype, string subtypeName, string poiName, Cultures currentCulture)
        {
            // hotels, sanatories, nameless motels, mehmanxana
            if (type == (int)CategoryMap.HOTEL &&
                subtypeName != null &&
                subtype != (int)YelpenType.MOTEL &&
                subtype != (int)LodgingType.SANATORIUM &&
                (poiName.IndexOf(subtypeName, System.StringComparison.OrdinalIgnoreCase) == -1))
            {
                // A hotel gets its subtype label in front, e.g. label Hostel and name Sahil give
                // Hostel: Sahil. This is skipped for motel and sanatorium subtypes and when the
                // name already holds the label in any letter case.
                return FormatStringForHtml(subtypeName + ": " + poiName);
            }

            // bus stations and nameless car related, mehmanxana
            if (type == (int)CategoryMap.TRANSPORTATION &&
                subtypeName != null &&
                (subtype == (int)TransportationType.CAR_RELATED &&
                (poiName.IndexOf(subtypeName, System.StringComparison.OrdinalIgnoreCase) == -1)) &&
                (poiName.IndexOf("Mehmanxana", System.StringComparison.OrdinalIgnoreCase) == -1)
                )
            {
                // Only the car-related transport subtype is prefixed, and only when the name
                // contains neither the label nor Mehmanxana, ignoring case.
                return FormatStringForHtml(subtypeName + ": " + poiName);
            }
    
            // metro station
            if (
                type == (int)CategoryMap.NAVIGATION
                && subtype == (int)NavigationType.METRO
                )
            {
                // Russian gets the Cyrillic prefix; every other culture, az included, gets Metro.
                if (currentCulture == Cultures.ru)
                    return FormatStringForHtml("Метро: " + poiName);
                else
                    return FormatStringForHtml("Metro: " + poiName);
            }

            // Countries, Districts, Cities, Towns, Settlements, Villages, Health resorts
            if (type == (int)CategoryMap.POPULATED_PLACE)
            {
                // Everything from the first "(" on is dropped, so "Quba (ancient)" becomes "Quba";
                // the space before "(" goes too, or "Quba  city" would get two.
                int mottoIndex = poiName.IndexOf("(");
                // IndexOf is called on poiName above, so a null name throws in this branch.
                if (mottoIndex != -1)
                    poiName = poiName.Substring(0, mottoIndex).TrimEnd();

                // For each listed kind, az appends a word, ru puts one in front and any other
                // culture appends an English word, so Quba as a village gives Quba kəndi, Село
                // Quba or Quba village. Unlisted subtypes fall to default and get only the cleaned
                // name.
                switch (subtype)
                {
                    // Country, district and regional city
                    case (int)PopulatedPlaceType.COUNTRY:
                    case (int)PopulatedPlaceType.DISTRICT:
                    case (int)PopulatedPlaceType.REGIONAL_CITY:
                        {
                            if (
                                currentCulture == Cultures.az)
                                return FormatStringForHtml(poiName + " şəhəri");

                            if (currentCulture == Cultures.ru)
                                return FormatStringForHtml("Город " + poiName);

                            return FormatStringForHtml(poiName + " city");
                        }

                    // Town, regional town and settlement
                    case (int)PopulatedPlaceType.TOWN:
                    case (int)PopulatedPlaceType.REGIONAL_TOWN:
                    case (int)PopulatedPlaceType.SETTLEMENT:
                        {
                            if (currentCulture == Cultures.az)
                                return FormatStringForHtml(poiName + " qəsəbəsi");

                            if (currentCulture == Cultures.ru)
                                return FormatStringForHtml("Поселок " + poiName);

                            return FormatStringForHtml(poiName + " settlement");
                        }

                    // Village, regional village and health resort
                    case (int)PopulatedPlaceType.VILLAGE:
                    case (int)PopulatedPlaceType.REGIONAL_VILLAGE:
                    case (int)PopulatedPlaceType.HEALTH_RESORT:
                        {
                            if (currentCulture == Cultures.az)
                                return FormatStringForHtml(poiName + " kəndi");

                            if (currentCulture == Cultures.ru)
                                return FormatStringForHtml("Село " + poiName);

                            return FormatStringForHtml(poiName + " village");
                        }

                    // Housing estate
                    case (int)PopulatedPlaceType.HOUSING_ESTATE:
                        {
                            if (currentCulture == Cultures.az)
                                return FormatStringForHtml(poiName + " bağ massivi");

                            if (currentCulture == Cultures.ru)
                                return FormatStringForHtml("Дачный поселок " + poiName);

                            return FormatStringForHtml(poiName + " housing estate");
                        }

                    // Nothing
                    default:
                        break;
                }

                return FormatStringForHtml(poiName);
            }

            // return the original POI name
            return FormatStringForHtml(poiName);
        }

        /// <summary>
        /// prepare the input string for further inclusion in the HTML output
        /// </summary>
        static private string FormatStringForHtml(string S)
        {
            if (string.IsNullOrEmpty(S))
            {
                return "";
            }
            // Quotes become spaces after trimming, so Bar 'X' becomes Bar  X with a trailing
            // space; unlike Stuff's helper of the same name, backslashes are kept.
            return (S.Trim().Replace("'", " ").Replace("\"", " "));
        }
    }
}
