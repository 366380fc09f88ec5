namespace DGL.MCT.TMS
{
    /// <summary>
    /// A point in whole units: zoom-18 pixels for map data, metres for the route flags. The
    /// fields are passed by ref to the projections.
    /// </summary>
    public struct PointI32
    {
        public int X;
        public int Y;

        public PointI32(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }
}
