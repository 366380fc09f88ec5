using System.IO;
using System.Drawing;

namespace DGL.MCT.TMS
{
    /// <summary>
    /// A building: either a footprint (closed rings, Storeys, address) that is filled in 2D and
    /// extruded in 3D, or a picture placed at a point (Image not null).
    /// </summary>
    public class Building : PolyLineObject
    {
        public Image Image;
        public int Storeys;
        public AddressLocator AddressLocator;

        public Building(PointI32[][] Figure, int Storeys, AddressLocator AddressLocator) : base(Figure, 0)
        {
            this.Storeys = Storeys;
            this.AddressLocator = AddressLocator;
        }

        /// <summary>
        /// A picture building whose bottom centre sits on (X, Y), zoom-18 pixels. SizeX, SizeY are
        /// its size in pixels at zoom 18: the renderers take Figure[0][1] - Figure[0][0] as that
        /// size times 128 and halve it per zoom level, so the box is the same at every zoom.
        /// </summary>
        public Building(int X, int Y, int SizeX, int SizeY, byte[] BinaryData)
            : base(new PointI32[][] { new PointI32[] { new PointI32(X, Y), new PointI32(X + (SizeX << 7), Y + (SizeY << 7)) } }, 0)
        {
            XMin = X - (SizeX >> 1);
            XMax = X + (SizeX >> 1);
            YMin = Y - SizeY;
            YMax = Y;

            // Empty or null data yields a building with no image, not an error.
            if ((BinaryData == null) || (BinaryData.Length == 0))
                Image = null;
            else
            {
                MemoryStream StreamToImage = new MemoryStream(BinaryData);

                Image = new Bitmap(StreamToImage);
            }
        }
    }
}
