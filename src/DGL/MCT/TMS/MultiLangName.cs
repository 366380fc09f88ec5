namespace DGL.MCT.TMS
{
    /// <summary>
    /// A name in the three languages of the map. A street has one instance shared by all its
    /// roads and buildings, because the route directions compare streets by reference.
    /// </summary>
    public class MultiLangName
    {
        public string Name_az;
        public string Name_ru;
        public string Name_en;

        public MultiLangName(string Name_az, string Name_ru, string Name_en)
        {
            this.Name_az = Name_az;
            this.Name_ru = Name_ru;
            this.Name_en = Name_en;
        }
    }

    /// <summary>
    /// The address of a road or building: its street (null when unnamed) and house number.
    /// </summary>
    public class AddressLocator
    {
        public MultiLangName Street;
        public string HouseNumber;

        public AddressLocator(MultiLangName Street, string HouseNumber)
        {
            this.Street = Street;
            this.HouseNumber = HouseNumber;
        }
    }
}
