/*
 * Parses binary point chains into nested Point arrays and models a 2D edge with a validity flag.
 * An edge can report its diagonal direction and exact coincidence with another edge. SetValid
 * invalidates an edge against a set of still-valid edges, so the final flags depend on the order
 * in which edges are processed.
 */
namespace Support.bll.graphics3
{
    using System;

    using System.Drawing;
    using System.IO;

    public struct gr_polyPointChines
    {
        public Point[][] points;

        public gr_polyPointChines(byte[] BinaryData)
        {
            MemoryStream ms = new MemoryStream(BinaryData);
            BinaryReader br = new BinaryReader(ms);

            br.ReadInt32();   //Type
            // After the skipped type value, the layout is a chain count, then for each chain a
            // point count followed by that many X,Y Int32 pairs.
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

    public sealed class gr_3D_EdgeSpecial
    {
        public System.Single X1;
        public System.Single Y1;
        public System.Single X2;
        public System.Single Y2;
        public bool Valid;

        public gr_3D_EdgeSpecial(int X1, int Y1, int X2, int Y2)
        {
            this.X1 = X1;
            this.Y1 = Y1;
            this.X2 = X2;
            this.Y2 = Y2;
            this.Valid = true;
        }

        /// <summary>
        /// 0  остальное
        /// 1  диагональ справа сверху
        /// 2  диагональ справа снизу
        /// </summary>
        public int Orientation()
        {
            // Returns 1 when X and Y grow together, as in (0,0)-(2,3); 2 when one grows while the
            // other shrinks, as in (0,3)-(2,0); and 0 for horizontal, vertical or zero-length
            // edges.
            if ((X1 < X2 && Y1 < Y2) || (X2 < X1 && Y2 < Y1))
            {
                return (1);
            }
            else if ((X1 < X2 && Y1 > Y2) || (X2 < X1 && Y2 > Y1))
            {
                return (2);
            }

            return (0);
        }


        /// <summary>
        /// это ребро лежит в тч самом месте что и заданное
        /// </summary>
        public bool HastheSamePlace(gr_3D_EdgeSpecial Edge)
        {
            // The comparison is exact and directional: the same segment stored with reversed
            // endpoints returns false.
            if (this.X1 == Edge.X1 && this.Y1 == Edge.Y1 &&
               this.X2 == Edge.X2 && this.Y2 == Edge.Y2)
            {
                return (true);
            }
            return (false);
        }

        public void SetValid(gr_3D_EdgeSpecial[] Edges)
        {
            foreach (gr_3D_EdgeSpecial Edge in Edges)
            {
                // Edges already invalidated are ignored, and the reference check skips the edge
                // itself.
                if (!Edge.Valid) continue;
                if (Edge == this) continue;
                // True when both of this edge's Y values lie below one of the other edge's
                // endpoint Y values.
                bool IsTrue = (this.Y1 < Edge.Y1 && this.Y2 < Edge.Y1) || (this.Y1 < Edge.Y2 && this.Y2 < Edge.Y2);
                if (IsTrue)
                {
                    // This edge is also marked invalid only when one of its X endpoints falls
                    // strictly inside the other edge's X span. The first such edge sets Valid to
                    // false and ends the scan.
                    IsTrue = (Edge.X1 < this.X1 && this.X1 < Edge.X2) || (Edge.X2 < this.X1 && this.X1 < Edge.X1) ||
                       (Edge.X1 < this.X2 && this.X2 < Edge.X2) || (Edge.X2 < this.X2 && this.X2 < Edge.X1);
                    if (IsTrue)
                    {
                        this.Valid = false;
                        break;
                    }
                }
            };
            return;
        }
    }
}
