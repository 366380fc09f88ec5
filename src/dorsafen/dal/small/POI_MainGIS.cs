/*
 * Builds a fixed catalogue of point-of-interest categories, each identified by an integer code
 * whose high byte picks a group (0x01 food, 0x02 lodging and so on) and whose low byte picks a
 * subtype, with 0x00 as the group's catch-all. The static constructor fills a list once and then
 * indexes the same objects by code in a dictionary. Code lookups and icon retrieval read the
 * dictionary, while the reverse lookup from Russian type and subtype names scans the list in
 * insertion order. FillByImages attaches an icon to every entry and must run before Images returns
 * anything but null. A separate switch maps codes to hex-text codes without consulting the table.
 */
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
namespace dorsafen.dal.small
{
    /// <summary>
    /// Assembly for interpreting and translating over different POI codes
    /// </summary>
    public static class POI_MainGIS
    {
        /// <summary>
        /// Collection of POI types indexed by code value
        /// </summary>
        public static Dictionary<int, TypeStructure2D> TypeCollectionD = new Dictionary<int, TypeStructure2D>(100);
        /// <summary>
        /// Collection or POI types
        /// </summary>
        public static List<TypeStructure2D> TypeCollection = new List<TypeStructure2D>(100);
        /// <summary>
        /// Runs once, before the first access to any member of the class. Entries are appended
        /// group by group, each group listing its 0xGG01-upward subtypes and then its 0xGG00
        /// catch-all last. That order is the order FillByImages loads icons in and
        /// Translate_TypeSubtype2Code_ru searches in. An exception thrown here surfaces as
        /// TypeInitializationException, and every later use of the class fails the same way.
        /// </summary>
        static POI_MainGIS()
        {
            // Example of the code layout: 0x0101 has high byte 0x01 (group "Food") and low byte
            // 0x01 (subtype "Restaurant"). The last three arguments, 10, 16 and 18, replace the
            // field defaults 7, 16 and 18 for zoom1_min, zoom2_min and zoom3_min.
            TypeCollection.Add(new TypeStructure2D(0x0101, "Food", "Питание", "Restaurant", "Ресторан", "", 10, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0102, "Food", "Питание", "FastFood", "Фастфуд", "Including manufactured food", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0103, "Food", "Питание", "Pizzeria", "Пиццерия", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0104, "Food", "Питание", "Cafe", "Кафе", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0105, "Food", "Питание", "Bar", "Бар", "Bar, Night club, so on", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0106, "Food", "Питание", "Specific", "Особый", "Specific types of food", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0107, "Food", "Питание", "Tea", "Чай", "", 18, 18, 18));
            // Low byte 0x00 marks the group's catch-all entry, whose SubType_ru repeats the group
            // name. A reverse lookup with type "Питание" and subtype "Питание" therefore returns
            // 0x0100, which is 256.
            TypeCollection.Add(new TypeStructure2D(0x0100, "Food", "Питание", "Food", "Питание", "Other", 18, 18, 18));

            // Group 0x02. As in every group, its codes are hex, so 0x0201 is 513 in decimal, the
            // form FillByImages uses in file names.
            TypeCollection.Add(new TypeStructure2D(0x0201, "Lodging", "Проживание", "Hotel", "Отель", "Hotel/Motel", 10, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0202, "Lodging", "Проживание", "Dormitory", "Общежитие", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0203, "Lodging", "Проживание", "Resort", "Курорт", "", 16, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0200, "Lodging", "Проживание", "Lodging", "Проживание", "Other", 18, 18, 18));

            TypeCollection.Add(new TypeStructure2D(0x0301, "Attraction", "Привлекательность", "Info", "Инфо", "Information for tourists", 14, 14, 14));
            // 7 is the smallest first zoom value in the table. Only a few landmark-like and
            // transport entries use it, while most entries pass 18, 18, 18.
            TypeCollection.Add(new TypeStructure2D(0x0302, "Attraction", "Привлекательность", "Landmark", "Достоприм", "Landmarks", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0303, "Attraction", "Привлекательность", "Museum", "Музей", "Museum, Historical or Cultural place", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0304, "Attraction", "Привлекательность", "Library", "Библиотека", "", 16, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0305, "Attraction", "Привлекательность", "Theatre", "Театр", "Live theatre", 16, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0306, "Attraction", "Привлекательность", "Cinema", "Кино", "", 16, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0307, "Attraction", "Привлекательность", "Bowling", "Боулинг", "", 16, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0308, "Attraction", "Привлекательность", "Billiards", "Бильярд", "", 16, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0309, "Attraction", "Привлекательность", "Casino", "Казино", "", 18, 18, 18));
            // 0x030A follows 0x0309 in hex, so codes inside a group step past 9 into A–F before
            // reaching 0x0310.
            TypeCollection.Add(new TypeStructure2D(0x030A, "Attraction", "Привлекательность", "Zoo", "Зоопарк", "Zoo, Aquarium", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x030B, "Attraction", "Привлекательность", "Park", "Парк", "Park, Garden", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x030C, "Attraction", "Привлекательность", "Worship", "Богослужение", "Place of worship", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x030D, "Attraction", "Привлекательность", "View", "Вид", "Place of beautiful or very interesting view for taking photo or observe.", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x030E, "Attraction", "Привлекательность", "Monument", "Монумент", "", 14, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x030F, "Attraction", "Привлекательность", "Fountain", "Фонтан", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0310, "Attraction", "Привлекательность", "Source", "Источник", "Source, Spring, Drinking water", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0311, "Attraction", "Привлекательность", "Tower", "Башня", "TV, Radio, Maidens Tower", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0312, "Attraction", "Привлекательность", "Vulcano", "Вулкан", "Crater, volcanic mountain,… (Mud volcanos are the famous attraction of Azerbaijan)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0313, "Attraction", "Привлекательность", "Beach", "Пляж", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0300, "Attraction", "Привлекательность", "Attraction", "Привлекательность", "Other", 18, 18, 18));

            // Sport group 0x04 has no cases in Translate_TypeSubtype2NNType_ru, so every code
            // added here translates to an empty string.
            TypeCollection.Add(new TypeStructure2D(0x0401, "Sport", "Спорт", "Pool", "Бассейн", "Swimming pool", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0402, "Sport", "Спорт", "Stadium", "Стадион", "Stadium, Arena, Track", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0403, "Sport", "Спорт", "Fishing", "Рыбалка", "Fishing spot", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0404, "Sport", "Спорт", "Club", "Клуб", "Sport, Fitness clubs", 18, 18, 18));
            // The subtype text "Покупки" also belongs to 0x0800 in the shopping group. The reverse
            // lookup matches type and subtype together, so the differing type strings keep the two
            // apart.
            TypeCollection.Add(new TypeStructure2D(0x0405, "Sport", "Спорт", "Retail", "Покупки", "Sport and tourism goods (except GPS, Compases and other sport/tourism goods if only)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0406, "Sport", "Спорт", "GPS", "GPS", "GPS and Navigation devices", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0400, "Sport", "Спорт", "Sport", "Спорт", "Other", 18, 18, 18));

            // The third zoom value is not always 18. It is 16 here and 14 for 0x0301.
            TypeCollection.Add(new TypeStructure2D(0x0501, "Auto", "Авто", "FuelGas", "АЗС", "Fuel, Gas, (may include Wash service)", 16, 16, 16));
            TypeCollection.Add(new TypeStructure2D(0x0502, "Auto", "Авто", "Service", "Сервис", "Repair, Maintenance", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0503, "Auto", "Авто", "Parking", "Парковка", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0504, "Auto", "Авто", "Parts", "Запчасти", "Car spare parts", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0505, "Auto", "Авто", "Retail", "Продажа", "Cars retail", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0506, "Auto", "Авто", "CarRent", "Аренда", "Rent of cars", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0507, "Auto", "Авто", "TrLight", "Светофор", "Traffic Light", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0508, "Auto", "Авто", "Police", "ГАИ", "Traffic Police station", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0509, "Auto", "Авто", "CWR", "Шлагбаум", "Crossing with railway", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x050A, "Auto", "Авто", "Wash", "Мойка", "If only wash service", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0500, "Auto", "Авто", "Auto", "Авто", "Other", 18, 18, 18));

            // Communication group 0x06 also has no switch cases in
            // Translate_TypeSubtype2NNType_ru.
            TypeCollection.Add(new TypeStructure2D(0x0601, "Communication", "Связь", "Post", "Почта", "Post office (includes government)", 14, 14, 18));
            TypeCollection.Add(new TypeStructure2D(0x0602, "Communication", "Связь", "Phone", "Телефон", "Point with just telephone service", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0603, "Communication", "Связь", "Internet", "Интернет", "Internet cafe, Cybercafe, …", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0600, "Communication", "Связь", "Communication", "Связь", "Other", 18, 18, 18));

            // The service group has the most entries, 0x0701 to 0x071B plus 0x0700. Its type text
            // "Служба/Услуги" includes a slash, which callers must pass exactly (apart from case
            // and outer spaces) to the reverse lookup.
            TypeCollection.Add(new TypeStructure2D(0x0701, "Service", "Служба/Услуги", "Hospital", "Больница", "Hospital, Clinic", 14, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0702, "Service", "Служба/Услуги", "Medical", "Медпункт", "Small offices, First Aid (excluding Dental services, if only)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0703, "Service", "Служба/Услуги", "Dentist", "Стоматолог", "Dental office Clinic", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0704, "Service", "Служба/Услуги", "Massage", "Массаж", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0705, "Service", "Служба/Услуги", "Police", "Полиция", "Police station (except traffic police)", 14, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0706, "Service", "Служба/Услуги", "Fire", "Пожарная", "Fire department", 14, 16, 18));
            TypeCollection.Add(new TypeStructure2D(0x0707, "Service", "Служба/Услуги", "Domestic", "Быт", "Laundry, chemical treatment of clothes, ...", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0708, "Service", "Служба/Услуги", "Hairdressing", "СалонКрасоты", "Hairdressing, beauty salon", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0709, "Service", "Служба/Услуги", "Business", "Бизнес", "Related to business activity (does not include government)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070A, "Service", "Служба/Услуги", "ATM", "Банкомат", "Bank machine", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070B, "Service", "Служба/Услуги", "Bank", "Банк", "Bank (may include exchange services)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070C, "Service", "Служба/Услуги", "Exchange", "ОбменВалют", "Office with only Exchange services", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070D, "Service", "Служба/Услуги", "WC", "Туалет", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070E, "Service", "Служба/Услуги", "Sauna", "Сауна", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x070F, "Service", "Служба/Услуги", "Photo", "Фотоателье", "Photographer", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0710, "Service", "Служба/Услуги", "Atelier", "Ателье", "Dressmaking atelier, Repair for clothes", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0711, "Service", "Служба/Услуги", "RpElectric", "РемонтЭлектро", "Repair for electric appliances (excluding computers - see Shopping type)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0712, "Service", "Служба/Услуги", "RpShoes", "РемонтОбуви", "Repair for shoes", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0713, "Service", "Служба/Услуги", "RpFurniture", "РемонтМебели", "Repair for furniture", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0714, "Service", "Служба/Услуги", "RpOther", "РемонтПрочее", "Repair for others - watches, ", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0715, "Service", "Служба/Услуги", "Lawyer", "Юрист", "Lawyer's office", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0716, "Service", "Служба/Услуги", "Notary", "Нотариат", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0717, "Service", "Служба/Услуги", "Insurance", "Страхование", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0718, "Service", "Служба/Услуги", "Realty", "Недвижимость", "Realty agency", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0719, "Service", "Служба/Услуги", "Education", "Курсы", "Courses (language, Computer, other), Small-sized and specific education", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x071A, "Service", "Служба/Услуги", "Nursery", "Ясли", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x071B, "Service", "Служба/Услуги", "Pawnshop", "Ломбард", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0700, "Service", "Служба/Услуги", "Service", "Услуги", "Other (excluding transport)", 18, 18, 18));

            // The shopping group runs from 0x0801 to 0x0813 plus its catch-all 0x0800.
            TypeCollection.Add(new TypeStructure2D(0x0801, "Shopping", "Торговля", "Market", "Рынок", "Market, Fair", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0802, "Shopping", "Торговля", "Department store", "Универмаг", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0803, "Shopping", "Торговля", "Dressing", "Одежда", "Apparel, Clothes, shoes", 18, 18, 18));
            // The subtype "Питание" repeats the food group's name. Only the type text "Торговля"
            // makes a reverse lookup land here, at 0x0804 (2052), rather than at 0x0100.
            TypeCollection.Add(new TypeStructure2D(0x0804, "Shopping", "Торговля", "Food", "Питание", "Food goods, grocery, wholefood, foodstuffs, drinking water (Special for food)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0805, "Shopping", "Торговля", "Shop", "Магазин", "Small shops selling food and household goods (Not only food)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0806, "Shopping", "Торговля", "Computers", "Компьютеры", "Computers (almost all includes  repair of Computers and maintenance service)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0807, "Shopping", "Торговля", "Furniture", "Мебель", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0808, "Shopping", "Торговля", "Manufacture", "Изготовление", "Manufacture Goods (does not include Jeweller)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0809, "Shopping", "Торговля", "Household", "Хозтовары", "Household goods (house and garden)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080A, "Shopping", "Торговля", "Electric", "Электротовары", "Electric, Electronic", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080B, "Shopping", "Торговля", "Mobile", "Мобильные", "Mobile devices (except GPS, Compases and other sport/tourism goods if only)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080C, "Shopping", "Торговля", "Gift", "Подарки", "Gift, Souvenirs", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080D, "Shopping", "Торговля", "Flower", "Цветы", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080E, "Shopping", "Торговля", "Jeweler", "Ювелир", "Manufacture, remaking, sale,…", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x080F, "Shopping", "Торговля", "Pet", "Зверюшки", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0810, "Shopping", "Торговля", "Pharmacy", "Аптека", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0811, "Shopping", "Торговля", "Construction", "Стройматериалы", "Materials for construction, building, appartment restauration", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0812, "Shopping", "Торговля", "Religion", "Религия", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0813, "Shopping", "Торговля", "Perfumery", "Парфюмерия", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0800, "Shopping", "Торговля", "Shopping", "Покупки", "Other", 18, 18, 18));

            TypeCollection.Add(new TypeStructure2D(0x0901, "Transport", "Транспорт", "Bus", "Автобус", "Bus stop, Bus station, …", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0902, "Transport", "Транспорт", "Metro", "Метро", "Underground/Subway/Metro station", 14, 14, 18));
            TypeCollection.Add(new TypeStructure2D(0x0903, "Transport", "Транспорт", "Airtickets", "Авиабилеты", "Air Transportation - tickets, services except Airports and its terminals", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0904, "Transport", "Транспорт", "Railway", "ЖД", "Railway station, terminal,…", 10, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0905, "Transport", "Транспорт", "Port", "Порт", "All types of Sea-transport including Ferry.", 7, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0906, "Transport", "Транспорт", "AirPort", "Аэропорт", "All types of AirPorts and its terminals.", 10, 10, 18));
            // The subtype "Услуги" matches the SubType_ru of 0x0700. The type strings "Транспорт"
            // and "Служба/Услуги" differ, so the reverse lookup still yields separate codes.
            TypeCollection.Add(new TypeStructure2D(0x0907, "Transport", "Транспорт", "Service", "Услуги", "Travel agency, Assurance related to transportation, so on", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0900, "Transport", "Транспорт", "Transport", "Транспорт", "Other", 18, 18, 18));

            TypeCollection.Add(new TypeStructure2D(0x0A01, "Office", "Офис", "Government", "Госслужба", "Different government offices", 10, 10, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A02, "Office", "Офис", "Court", "Суд", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A03, "Office", "Офис", "BCP", "КПП", "Border Crossing Point", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A04, "Office", "Офис", "HighSchool", "ВУЗ", "High Schools, Universities, ", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A05, "Office", "Офис", "School", "Школа", "Secondary school, ", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A06, "Office", "Офис", "Hall", "Помещение", "Celebration Halls, Auditorium, Premise for 1day rent (except appartment)", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A07, "Office", "Офис", "Industry", "Промышленность", "Different industrial structures", 18, 18, 18));
            // The subtype "Изготовление" also appears at 0x0808. The type text "Офис" selects
            // 0x0A08 (2568) instead.
            TypeCollection.Add(new TypeStructure2D(0x0A08, "Office", "Офис", "Manufacture", "Изготовление", "Small-sized production", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A09, "Office", "Офис", "Organization", "Организация", "Offices of different organizations", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A0A, "Office", "Офис", "Utility", "Службы", "Administrative offices", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0A00, "Office", "Офис", "Office", "Офис", "Other", 18, 18, 18));

            // Water group 0x0B and other group 0x0C have no switch cases, so their codes translate
            // to an empty string.
            TypeCollection.Add(new TypeStructure2D(0x0B01, "Water", "Вода", "Lake", "Озеро", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B02, "Water", "Вода", "Reservoir", "Резервуар", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B03, "Water", "Вода", "Settler", "Отстойник", "Mud selling sumps, other that possible contain waste", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B04, "Water", "Вода", "Swamp", "Болото", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B05, "Water", "Вода", "Ice", "Ледник", "Ice streams, Ice", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B06, "Water", "Вода", "Club", "Клуб", "Clubs - Yacht, boot, swimming, so on", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0B00, "Water", "Вода", "Water", "Вода", "Other", 18, 18, 18));

            TypeCollection.Add(new TypeStructure2D(0x0C01, "Other", "Прочее", "Danger", "Опасность", "Dangerous places", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0C02, "Other", "Прочее", "Cemetery", "Кладбище", "", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0C03, "Other", "Прочее", "Construction", "Стойка", "Construction yard, New object", 18, 18, 18));
            TypeCollection.Add(new TypeStructure2D(0x0C04, "Other", "Прочее", "Reservation", "Резервация", "", 18, 18, 18));
            // This catch-all has an empty notes argument, so all three note fields of this entry
            // hold an empty string.
            TypeCollection.Add(new TypeStructure2D(0x0C00, "Other", "Прочее", "Other", "Прочее", "", 18, 18, 18));

            // The dictionary holds the same instances as the list, so an icon set through one is
            // seen through the other. Codes must be unique, because Dictionary.Add throws
            // ArgumentException on a repeated key, and here that would break the type's
            // initialization. The 133 codes above are all distinct.
            for (int i = 0; i < TypeCollection.Count; i++) TypeCollectionD.Add(TypeCollection[i].Code, TypeCollection[i]);
        }

        /// <summary>
        /// Gets an icon for POI by its code
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static object Images(int Code)
        {
            // TryGetValue avoids the KeyNotFoundException an indexer would throw for an unknown
            // code.
            TypeStructure2D TS;
            // A code not in the table, such as 0x0108, returns null instead of failing.
            if (!TypeCollectionD.TryGetValue(Code, out TS)) return null;
            // The entry's Object is also null until FillByImages has run, because both
            // constructors start it at null. Callers cast the returned object to an image type
            // themselves.
            return TS.Object;
        }

        /// <summary>
        /// Gets POI type object by its code
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static TypeStructure2D TypeStructure2DByCode(int Code)
        {
            // The returned instance is the shared table entry, not a copy. Changing its fields
            // changes what every other lookup sees.
            TypeStructure2D TS;
            // Unknown codes yield null, so callers must check before reading fields.
            if (!TypeCollectionD.TryGetValue(Code, out TS)) return null;
            return TS;
        }

        /// <summary>
        /// Loads icons for POI instances from folder within 
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="Postfix"></param>
        public static void FillByImages(string prefix, string Postfix)
        {
            // Visits entries in list order and gives every one an icon: the file's image if the
            // file exists, otherwise a blank placeholder.
            for (int i = 0; i < TypeCollection.Count; i++)
            {
                TypeStructure2D Generator = TypeCollection[i];
                // The code is written in decimal, zero-padded to seven digits. For example, 0x0305
                // is 773, which gives prefix + "0000773" + Postfix, and 0x0A01 is 2561, which
                // gives "0002561".
                string p = prefix + Generator.Code.ToString("0000000") + Postfix;
                // Builds a 16×16 placeholder cleared to white. Entries without a file keep this
                // bitmap, so later drawing code does not meet a null icon.
                Bitmap b = new Bitmap(16, 16, PixelFormat.Format24bppRgb); Graphics g = Graphics.FromImage(b); g.Clear(Color.White); g.Dispose();
                // File.Exists also returns false when the path is invalid or cannot be accessed,
                // so those entries silently get the placeholder.
                if (File.Exists(p))
                {
                    // The file stays open while the image is in use. It is opened through a stream
                    // because GDI+ opens a file name itself, without Mono's mapping of the
                    // backslash path. Load errors, such as an invalid format, go to the caller and
                    // stop the loop part-way.
                    Image i1 = Image.FromStream(File.OpenRead(p));
                    // The placeholder is released because the loaded image takes its place.
                    b.Dispose();
                    // The cast holds for raster formats, for which Image.FromStream returns a
                    // Bitmap. A metafile image would make the cast throw InvalidCastException.
                    b = (Bitmap)i1;
                }
                // Replaces whatever Object the entry held before, so calling this again with
                // another prefix or postfix swaps every icon.
                Generator.Object = b;
            }
        }

        /// <summary>
        /// Returns Type code value for set of Type and SubType values
        /// </summary>
        /// <param name="Type_ru"></param>
        /// <param name="SubType_ru"></param>
        /// <returns></returns>
        public static int Translate_TypeSubtype2Code_ru(string Type_ru, string SubType_ru)
        {
            // Scans the list in insertion order and compares trimmed, upper-cased text under the
            // current culture, so " торговля " and "АПТЕКА" match 0x0810 (2064). Both strings must
            // be non-null, because Trim on a null argument throws NullReferenceException on the
            // first iteration. Each type and subtype pair in the table occurs once, so the first
            // match is the only one.
            foreach (TypeStructure2D TS in TypeCollection)
                if (TS.Type_ru.Trim().ToUpper() == Type_ru.Trim().ToUpper() && TS.SubType_ru.Trim().ToUpper() == SubType_ru.Trim().ToUpper())
                    return TS.Code;
            // Returns -1 when no pair matches. Empty or blank arguments always end here, because
            // every table entry has non-empty type and subtype text.
            return -1;
        }

        /// <summary>
        /// Returns translation for a code value
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public static string Translate_TypeSubtype2NNType_ru(int Code)
        {
            // This mapping is written out by hand and does not read TypeCollection, so adding a
            // table entry does not add a case here. It is many-to-one: for example, 0x0104 and
            // 0x0107 both give "0x2a0e", so a result cannot be turned back into a single code.
            switch (Code)
            {
                case 0x0101: return "0x2a06";
                case 0x0102: return "0x2a07";
                case 0x0103: return "0x2a0a";

                case 0x0104: return "0x2a0e";
                case 0x0105: return "0x2d02";
                case 0x0106: return "0x2a12";
                case 0x0107: return "0x2a0e";
                case 0x0100: return "0x2a00";

                case 0x0201: return "0x2b01";
                // Both hotel (0x0201) and dormitory (0x0202) map to the same text.
                case 0x0202: return "0x2b01";
                case 0x0203: return "0x2b04";
                case 0x0200: return "0x2b00";

                case 0x0301: return "0x4c00";
                // 0x0302, 0x030D and 0x0300 all return "0x2c04".
                case 0x0302: return "0x2c04";
                case 0x0303: return "0x2c02";
                case 0x0304: return "0x2c03";
                case 0x0305: return "0x2d01";
                case 0x0306: return "0x2d03";
                case 0x0307: return "0x2d07";
                case 0x0308: return "0x2d00";
                case 0x0309: return "0x2d04";
                case 0x030A: return "0x2c07";
                case 0x030B: return "0x2c01";
                case 0x030C: return "0x2c0b";
                case 0x030D: return "0x2c04";
                // Some results start with "0xF" while others start with a lower digit. The strings
                // are returned exactly as written, and their letter case is not uniform.
                case 0x030E: return "0xF301";
                case 0x030F: return "0xF302";
                case 0x0310: return "0x6414";
                case 0x0311: return "0x6411";
                case 0x0312: return "0x6608";
                case 0x0313: return "0x6604";
                case 0x0300: return "0x2c04";

                case 0x0701: return "0x3002";
                case 0x0702: return "0x4b00";
                case 0x0703: return "0xF801";
                case 0x0704: return "0x4b00";
                case 0x0705: return "0x3001";
                case 0x0706: return "0x3008";
                case 0x0707: return "0x2f10";
                case 0x0708: return "0xF602";
                case 0x0709: return "0x2f11";
                case 0x070A: return "0xF601";
                // 0x070B, 0x070C and 0x071B share one result.
                case 0x070B: return "0x2f06";
                case 0x070C: return "0x2f06";
                case 0x070D: return "0x4e00";
                case 0x070E: return "0xF603";
                case 0x070F: return "0xF605";
                case 0x0710: return "0xF606";
                case 0x0711: return "0xF607";
                case 0x0712: return "0xF60a";
                case 0x0713: return "0xF60b";
                case 0x0714: return "0x2f13";
                case 0x0715: return "0xF60c";
                case 0x0716: return "0xF60d";
                case 0x0717: return "0xF60e";
                case 0x0718: return "0xF60f";
                // "0x2c05" is returned for both 0x0719 and 0x0A05, which are in different groups.
                case 0x0719: return "0x2c05";
                case 0x071A: return "0xF501";
                case 0x071B: return "0x2f06";
                case 0x0700: return "0x2f00";

                case 0x0801: return "0xF701";
                case 0x0802: return "0x2e01";
                case 0x0803: return "0x2e07";
                case 0x0804: return "0x2e02";
                case 0x0805: return "0x2e06";
                case 0x0806: return "0x2e0b";
                case 0x0807: return "0x2e09";
                case 0x0808: return "0xF703";
                case 0x0809: return "0xF704";
                case 0x080A: return "0xF705";
                case 0x080B: return "0xF706";
                case 0x080C: return "0xF709";
                case 0x080D: return "0xF70a";
                case 0x080E: return "0xF70b";
                case 0x080F: return "0xF70c";
                case 0x0810: return "0x2e05";
                case 0x0811: return "0x2e08";
                case 0x0812: return "0x2e0a";
                case 0x0813: return "0x2e0a";
                case 0x0800: return "0x2e00";

                case 0x0901: return "0x2f17";
                case 0x0902: return "0xF005";
                case 0x0903: return "0xF614";
                case 0x0904: return "0xF006";
                case 0x0905: return "0xF00a";
                case 0x0906: return "0x5900";
                case 0x0907: return "0xF613";
                // "0x2900" is shared by 0x0900, 0x0A09 and 0x0A00.
                case 0x0900: return "0x2900";

                case 0x0A01: return "0x3007";
                case 0x0A02: return "0x3004";
                case 0x0A03: return "0x3006";
                case 0x0A04: return "0xF504";
                case 0x0A05: return "0x2c05";
                // Office hall 0x0A06 returns the same text as billiards 0x0308.
                case 0x0A06: return "0x2d00";
                // Industry 0x0A07 and manufacture 0x0A08 share a result.
                case 0x0A07: return "0x6400";
                case 0x0A08: return "0x6400";
                case 0x0A09: return "0x2900";
                case 0x0A0A: return "0x2f15";
                case 0x0A00: return "0x2900";
            }
            // Reached for any code without a case. That includes every code in groups 0x04, 0x05,
            // 0x06, 0x0B and 0x0C, and codes outside the table. Callers therefore have to treat an
            // empty string as "no mapping".
            return "";
        }
    }

    /// <summary>
    /// POI describing instance
    /// </summary>
    public class TypeStructure2D
    {
        /// <summary>
        /// POI integer code value
        /// </summary>
        public int Code;
        /// <summary>
        /// Image as a POI instance icon
        /// </summary>
        public object Object;
        /// <summary>
        /// POI type text value in English
        /// </summary>
        public string Type_en;
        /// <summary>
        /// POI type text in Natove languge
        /// </summary>
        public string Type_ru;
        /// <summary>
        /// POI sub-type text in English
        /// </summary>
        public string SubType_en;
        /// <summary>
        /// POI sub-type text in Native language
        /// </summary>
        public string SubType_ru;
        /// <summary>
        /// POI Description text in native language 
        /// </summary>
        public string Notes_az;
        /// <summary>
        /// POI description text in English
        /// </summary>
        public string Notes_en;
        /// <summary>
        /// POI description text in Native language
        /// </summary>
        public string Notes_ru;
        /// <summary>
        /// Minimal zoom value for showing the instance on map
        /// </summary>
        public int zoom1_min = 7;
        /// <summary>
        /// Second Minimal zoom value for showing the instance on map
        /// </summary>
        public int zoom2_min = 16;
        /// <summary>
        /// Third Minimal zoom value for showing the instance on map
        /// </summary>
        public int zoom3_min = 18;
        /// <summary>
        /// Creates POI instance
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Type_en"></param>
        /// <param name="Type_ru"></param>
        /// <param name="SubType_en"></param>
        /// <param name="SubType_ru"></param>
        /// <param name="Notes_en"></param>
        public TypeStructure2D(int Code, string Type_en, string Type_ru, string SubType_en, string SubType_ru, string Notes_en)
        {
            // The zoom fields are not assigned here, so they keep their initializer values 7, 16
            // and 18. Those initializers run before the constructor body.
            this.Code = Code;
            // The icon stays null until FillByImages assigns one.
            Object = null;
            this.Type_en = Type_en;
            this.Type_ru = Type_ru;
            this.SubType_en = SubType_en;
            this.SubType_ru = SubType_ru;
            // The single notes argument is copied into all three note fields, so Notes_az,
            // Notes_en and Notes_ru start with the same text.
            this.Notes_az = Notes_en;
            this.Notes_en = Notes_en;
            this.Notes_ru = Notes_en;
        }

        /// <summary>
        /// Creates POI instance
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Type_en"></param>
        /// <param name="Type_ru"></param>
        /// <param name="SubType_en"></param>
        /// <param name="SubType_ru"></param>
        /// <param name="Notes_en"></param>
        /// <param name="zoom1_min"></param>
        /// <param name="zoom2_min"></param>
        /// <param name="zoom3_min"></param>
        public TypeStructure2D(int Code, string Type_en, string Type_ru, string SubType_en, string SubType_ru, string Notes_en, int zoom1_min, int zoom2_min, int zoom3_min)
        {
            // Every entry in the static table is built with this overload.
            this.Code = Code;
            Object = null;
            this.Type_en = Type_en;
            this.Type_ru = Type_ru;
            this.SubType_en = SubType_en;
            this.SubType_ru = SubType_ru;
            // As in the shorter overload, one notes argument fills all three note fields.
            this.Notes_az = Notes_en;
            this.Notes_en = Notes_en;
            this.Notes_ru = Notes_en;
            // The three zoom values are stored as given, with no range or order check, and they
            // overwrite the field initializers.
            this.zoom1_min = zoom1_min;
            this.zoom2_min = zoom2_min;
            this.zoom3_min = zoom3_min;
        }

    }
}
