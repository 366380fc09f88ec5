/*
 * Decodes a binary blob into segments of points. After one skipped 32-bit integer, it reads the
 * segment count, then for each segment a point count followed by that many little-endian X, Y
 * integer pairs. Data that ends early throws EndOfStreamException.
 */
#region Using

using System.IO;
using System.Drawing;
using System.Data.SqlClient;


using Support;
using Support.dal;



using Support.config;

#endregion

namespace Support.bll.gobjects {
public struct Road
{
    public string Name;
    public int rType;
    public Point[][] points;

    public Road(byte[] BinaryData, string Name, int rType)
    {
        this.Name = Name;
        this.rType = rType;
        MemoryStream ms = new MemoryStream(BinaryData);
        BinaryReader br = new BinaryReader(ms);

        // This leading value is read only to move past it.
        br.ReadInt32();

        int NumberOfSegments = br.ReadInt32();

        points = new Point[NumberOfSegments][];
        for (int i = 0; i < NumberOfSegments; i++)
        {
            int SizeOfSegment = br.ReadInt32();
            points[i] = new Point[SizeOfSegment];

            for (int j = 0; j < SizeOfSegment; j++)
            {
                Point tmpP = new Point();

                tmpP.X = br.ReadInt32();
                tmpP.Y = br.ReadInt32();
                points[i][j] = tmpP;
            }
        }
    }

}

}
