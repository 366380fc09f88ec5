/*
 * Two point types plus array helpers for polylines and rings. PointD is a class, so helpers that
 * keep input points return arrays sharing those objects with the input, while snapped points are
 * new objects. GetSimplifiedLine and GetSimplifiedRing snap coordinates to a grid, then call
 * GetClearedFromDoublePoints with distance zero to drop the repeats the snapping creates.
 */
using System;
using System.Collections.Generic;

namespace BRIVIVEL.Base.Figures
{
    public class PointD
    {
        public double X;
        public double Y;

        public PointD(double X, double Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public double GetDistance(PointD P)
        {
            double Dx = this.X - P.X;
            double Dy = this.Y - P.Y;

            return Math.Sqrt(Dx * Dx + Dy * Dy);
        }
        public double GetDistanceQ(PointD P)
        {
            double Dx = this.X - P.X;
            double Dy = this.Y - P.Y;

            return Dx * Dx + Dy * Dy;
        }

    }

    public struct PointI
    {
        public int X;
        public int Y;

        public PointI(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        /// <summary>
        /// The cast truncates the square root toward zero, so (0,0) to (1,1) gives 1.
        /// </summary>
        public int GetDistance(PointI P)
        {
            Int64 Dx = this.X - P.X;
            Int64 Dy = this.Y - P.Y;

            return (int)Math.Sqrt(Dx * Dx + Dy * Dy);
        }
        public Int64 GetDistanceQ(PointI P)
        {
            Int64 Dx = this.X - P.X;
            Int64 Dy = this.Y - P.Y;

            return Dx * Dx + Dy * Dy;
        }
    }

    public static class PointDProcessor
    {
        /// <summary>
        /// Keeps the first point, then each later point whose squared distance from the last kept
        /// point, not from its input neighbour, exceeds Distance squared. With Distance 1,
        /// (0,0),(0.5,0),(2,0) becomes (0,0),(2,0). Arrays of fewer than two points come back as
        /// the same instance.
        /// </summary>
        public static PointD[] GetClearedFromDoublePoints(PointD[] Pts, double Distance)
        {
            if (Pts.Length < 2)
                return Pts;

            double Dist = Distance * Distance;
            
            List<PointD> L = new List<PointD>();
           
            PointD PD = Pts[0];
            L.Add(PD);


            for (int i = 1; i < Pts.Length; i++)
            {
                double Dx = PD.X - Pts[i].X;
                double Dy = PD.Y - Pts[i].Y;

                if (Dx * Dx + Dy * Dy > Dist)
                {
                    L.Add(Pts[i]);
                    PD = Pts[i];
                }
            }

            return L.ToArray();

        }

        /// <summary>
        /// Endpoints stay the original objects, and interior points snap to the nearest multiple of
        /// Step. With Step 10, (14,26) becomes (10,30); Math.Round sends halves to even, so 25
        /// becomes 20.
        /// </summary>
        public static PointD[] GetSimplifiedLine(PointD[] Pts, double Step)
        {
            if (Pts.Length < 3)
                return Pts;

            List<PointD> L = new List<PointD>();
            L.Add(Pts[0]);

            for (int i = 1; i < Pts.Length - 1; i++)
            {
                double X = Math.Round(Pts[i].X / Step) * Step;
                double Y = Math.Round(Pts[i].Y / Step) * Step;

                L.Add(new PointD(X, Y));

            }

            L.Add(Pts[Pts.Length - 1]);

            return GetClearedFromDoublePoints(L.ToArray(), 0f);
        }

        /// <summary>
        /// Unlike GetSimplifiedLine, this also snaps the first and last points and has no length
        /// check.
        /// </summary>
        public static PointD[] GetSimplifiedRing(PointD[] Pts, double Step)
        {
            List<PointD> L = new List<PointD>();


            for (int i = 0; i < Pts.Length; i++)
            {
                double X = Math.Round(Pts[i].X / Step) * Step;
                double Y = Math.Round(Pts[i].Y / Step) * Step;

                L.Add(new PointD(X, Y));

            }

            return GetClearedFromDoublePoints(L.ToArray(), 0f);
        }

        public static PointD[] GetReversed(PointD[] Pts)
        {
            int L = Pts.Length;
            int T = L - 1;
            PointD[] Pts2 = new PointD[L];

            for (int i = 0; i < L; i++)
                Pts2[i] = Pts[T - i];

            return Pts2;
        }



        /// <summary>
        /// Compares every pair by exact coordinates and adds the earlier point once per later
        /// match. A point occurring three times is therefore added three times: twice for its first
        /// occurrence and once for its second.
        /// </summary>
        public static PointD[] GetCyclingPoints(PointD[] Pts)
        {
            List<PointD> L = new List<PointD>();

            if (Pts.Length < 2)
                return L.ToArray();

            for (int i = 0; i < Pts.Length; i++)
            {
                for (int j = i + 1; (j < Pts.Length); j++)
                {
                    if ((Pts[i].X == Pts[j].X) && (Pts[i].Y == Pts[j].Y))
                    {
                        L.Add(Pts[i]);
                    }
                }
            }

            return L.ToArray();
        }
    }
}
