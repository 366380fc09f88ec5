/*
 * Holds a text label's caption, font size and angle together with point chains parsed from a
 * binary blob. The blob holds a leading Int32, then a count of chains, and then for each chain its
 * point count followed by X,Y Int32 pairs.
 */
namespace Support.bll.gobjects
{
    using System;
    using System.Drawing;
    using Support;

    using System.IO;

    public struct TextLabel
    {
        public string Caption;
        public double FontSize;
        public double FontAngle;
        public Point[][] points;

        public TextLabel(byte[] BinaryData, string Caption, double FontSize, double FontAngle)
        {
            this.Caption = Caption;
            this.FontSize = FontSize;
            this.FontAngle = FontAngle;

            MemoryStream ms = new MemoryStream(BinaryData);
            BinaryReader br = new BinaryReader(ms);

            // The first Int32 is read only to move past it; its value is not kept.
            br.ReadInt32();

            Int32 pointArraysCount = br.ReadInt32();
            points = new System.Drawing.Point[pointArraysCount][];
            for (int i = 0; i < pointArraysCount; ++i)
            {
                Int32 pointsCount = br.ReadInt32();
                points[i] = new System.Drawing.Point[pointsCount];
                for (int j = 0; j < pointsCount; ++j)
                {
                    points[i][j].X = br.ReadInt32();
                    points[i][j].Y = br.ReadInt32();
                }
            }
        }
    }
}
