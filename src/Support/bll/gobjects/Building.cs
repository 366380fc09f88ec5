/*
 * Parses a binary building outline into polygons of integer points and gives the squared distance
 * from a query point to the outline's averaged centre. The constructor reads the stream once,
 * fills points and keeps the smallest Y seen. DistanceQ works in whole units of 1024 and falls
 * back to the stored X and Y when points is null.
 */
using System;
using System.IO;
using System.Drawing;

namespace Support.bll.gobjects
{
    /// <summary>
    /// As a value type, copies of a Building share the same points arrays, because arrays are
    /// references.
    /// </summary>
    public struct Building
    {

        public string Name;

        public int Type;

        public int Storeys;

        /// <summary>
        /// Holds one array per polygon, in stream order, and is filled only by the constructor.
        /// </summary>
        public Point[][] points;

        /// <summary>
        /// The constructor sets this to -1, and nothing in this struct changes it afterwards.
        /// </summary>
        public int X;

        /// <summary>
        /// Starts at int.MaxValue so that the first point read replaces it. It ends as the minimum
        /// Y over all points, or stays int.MaxValue when the data holds no points.
        /// </summary>
        public int Y;

        public Image Image;

        public int SizeX;

        public int SizeY;

        /// <summary>
        /// Реалзация гознаковых контуров зданий 
        /// </summary>
        public Building(byte[] BinaryData, int Type, int Storeys, string Name)
        {
            // Every field gets a value here, because a struct constructor has to assign all fields
            // before it returns.
            this.Storeys = Storeys;
            this.Type = Type;
            this.Name = Name;
            Image = null;

            X = -1;
            Y = int.MaxValue;
            SizeX = -1;
            SizeY = -1;

            MemoryStream StreamToImage = new MemoryStream(BinaryData);
            BinaryReader br = new BinaryReader(StreamToImage);
            // The leading 32-bit value is read and discarded, and the polygon data starts after
            // it.
            br.ReadInt32();
            
            int PolygCount = br.ReadInt32(); //polygons
            points = new Point[PolygCount][];

            for (int i = 0; i < PolygCount; i++)
            {
                // Each polygon is laid out as a point count followed by that many X, Y pairs, read
                // as little-endian 32-bit integers by BinaryReader.
                int PointCount = br.ReadInt32(); //points
                points[i] = new Point[PointCount];

                for (int j = 0; j < PointCount; j++)
                {
                    points[i][j].X = br.ReadInt32();
                        points[i][j].Y = br.ReadInt32();
                    // Example: points with Y values 500, 200 and 350 leave Y at 200.
                    if (Y > points[i][j].Y)
                        Y = points[i][j].Y;
                }
            }            
        }

        /// <summary>
        /// Растояние от контура до точки 
        /// </summary>
        public double DistanceQ(int X, int Y)
        {
            
            double dX, dY;

            if (points == null)
            {
                // The integer division happens before the result becomes a double, so a difference
                // of 2047 yields 1.
                dX = (this.X - X) / 1024;
                dY = (this.Y - Y) / 1024;
                return dX * dX + dY * dY;
            }

            int PointCount = 0;
            double dXX = 0.0;
            double dYY = 0.0;

            // растояние до центра фигуры
            foreach (Point[] p in points)
                foreach (Point pp in p)
                {
                    // Each coordinate is truncated to whole units of 1024 before summing, and
                    // the query X, Y subtracted below is put in the same units.
                    dXX += pp.X / 1024;
                    dYY += pp.Y / 1024;
                    PointCount++;
                }
            // Example: points (2048,0) and (4096,2048) sum to 6 and 2, which average to 3 and 1. A
            // query at (1024,1024) subtracts 1 and 1, giving 2 and 0, so the method returns 4.
            // With no points at all, the average is 0.0/0, which is NaN.
            dXX = dXX / PointCount - X / 1024;
            dYY = dYY / PointCount - Y / 1024;

            return dXX * dXX + dYY * dYY;
        }
    }
}
