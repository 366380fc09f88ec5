namespace DGL.MCT.TMS
{
    /// <summary>
    /// A line or area of the map: rings of zoom-18 pixels (areas are filled, lines stroked) and
    /// their bounding box. LType is the layer's kind: for borders see MapLayerTypes.
    /// </summary>
    public class PolyLineObject
    {
        public int XMin, XMax, YMin, YMax;
        public PointI32[][] Figure;
        public int LType;

        public PolyLineObject(PointI32[][] Figure, int LType)
        {
            this.Figure = Figure;
            this.LType = LType;
            XMin = YMin = int.MaxValue;
            XMax = YMax = int.MinValue;
            foreach (PointI32[] Ring in Figure)
                foreach (PointI32 P in Ring)
                {
                    if (P.X < XMin) XMin = P.X;
                    if (P.X > XMax) XMax = P.X;
                    if (P.Y < YMin) YMin = P.Y;
                    if (P.Y > YMax) YMax = P.Y;
                }
        }
    }

    /// <summary>
    /// A drawn road: Figure[0] is its line, LType &amp; 7 its level 1..7 (the pen), Name the name
    /// written along it (never null; empty strings for an unnamed road).
    /// </summary>
    public class Road_NS : PolyLineObject
    {
        public MultiLangName Name;

        public Road_NS(PointI32[][] Figure, int LType, MultiLangName Name) : base(Figure, LType)
        {
            this.Name = Name;
        }
    }

    /// <summary>
    /// A routable road between two nodes: Figure[0] runs from one end node to the other. Length
    /// is the ground length in metres, Speed in km/h; ID_Road is unique in the map.
    /// </summary>
    public class Road : Road_NS
    {
        public AddressLocator AddressLocator;
        public double Length;
        public double Speed;
        public int ID_Road;

        public Road(PointI32[][] Figure, int LType, MultiLangName Name, AddressLocator AddressLocator, double Length, double Speed, int ID_Road)
            : base(Figure, LType, Name)
        {
            this.AddressLocator = AddressLocator;
            this.Length = Length;
            this.Speed = Speed;
            this.ID_Road = ID_Road;
        }
    }

    /// <summary>
    /// A road end or junction in zoom-18 pixels, with every road that starts or ends here. Its
    /// number is its index in the store's List_Nodes.
    /// </summary>
    public class Node
    {
        public int X, Y;
        public Road[] Roads;

        public Node(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }
}
