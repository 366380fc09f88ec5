namespace bwp.integration.culture
{
    /// <summary>
    /// The site's languages. The code spells each language several ways; the spellings are aliases of one value.
    /// None is 0, because 0 in the session means "no language chosen".
    /// </summary>
    public enum Cultures
    {
        AZ = 1, AZ_az = AZ, Azeri = AZ, AzerbaijaniLatin = AZ, az = AZ, LNG_AZ = AZ,
        RU = 2, RU_ru = RU, Russian = RU, ru = RU, LNG_RU = RU,
        EN = 3, US_en = EN, English = EN
    }
}
