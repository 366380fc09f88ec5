using System;
using System.Collections.Generic;
using DGL.MCT.TMS;
using sme.DataProviderClasses;

namespace pfa_api
{
    /// <summary>
    /// The router over the store's road network (List_Nodes and their Roads): points in zoom-18
    /// pixels, lengths in metres. LoadNetwork builds a network that is never changed afterwards;
    /// a search only reads it and keeps its working data in locals, so concurrent requests may
    /// search while a new network is loaded (they finish on the one they started with).
    /// </summary>
    public static class pfa_engine
    {
        /// <summary>
        /// Every road once, with the nodes at the first and last point of its line, and per node
        /// the roads that lead on (Next) to the neighbour nodes (NextNode). Of several roads
        /// joining the same two nodes only the first in the node's Roads is kept, because that is
        /// the road the route's users find again between two consecutive nodes.
        /// </summary>
        sealed class Network
        {
            public Node[] Nodes;
            public Road[] Roads;
            public int[] First, Last;
            public int[][] Next, NextNode;
        }

        static volatile Network Net;

        /// <summary> with Speed 0 or less a road is taken at walking pace for MinTime </summary>
        const double SlowestSpeed = 5;

        public static void LoadNetwork(TMS_Store Store)
        {
            Network N = new Network();
            N.Nodes = Store.List_Nodes.ToArray();
            Dictionary<Road, int> Index = new Dictionary<Road, int>();
            List<Road> Roads = new List<Road>();
            List<List<int>> Ends = new List<List<int>>();
            for (int n = 0; n < N.Nodes.Length; n++)
                foreach (Road R in N.Nodes[n].Roads ?? new Road[0])
                {
                    int i;
                    if (!Index.TryGetValue(R, out i))
                    {
                        i = Roads.Count;
                        Index.Add(R, i);
                        Roads.Add(R);
                        Ends.Add(new List<int>());
                    }
                    Ends[i].Add(n);
                }
            N.Roads = Roads.ToArray();
            N.First = new int[N.Roads.Length];
            N.Last = new int[N.Roads.Length];
            for (int i = 0; i < N.Roads.Length; i++)
            {
                int a = Ends[i][0], b = Ends[i][Ends[i].Count - 1];
                PointI32 P = N.Roads[i].Figure[0][0];
                bool Swap = Sq(N.Nodes[b].X - P.X) + Sq(N.Nodes[b].Y - P.Y) < Sq(N.Nodes[a].X - P.X) + Sq(N.Nodes[a].Y - P.Y);
                N.First[i] = Swap ? b : a;
                N.Last[i] = Swap ? a : b;
            }
            N.Next = new int[N.Nodes.Length][];
            N.NextNode = new int[N.Nodes.Length][];
            for (int n = 0; n < N.Nodes.Length; n++)
            {
                List<int> Next = new List<int>(), NextNode = new List<int>();
                foreach (Road R in N.Nodes[n].Roads ?? new Road[0])
                {
                    int i = Index[R];
                    int m = N.First[i] == n ? N.Last[i] : N.First[i];
                    if (m == n || NextNode.Contains(m)) continue;
                    Next.Add(i);
                    NextNode.Add(m);
                }
                N.Next[n] = Next.ToArray();
                N.NextNode[n] = NextNode.ToArray();
            }
            Net = N;
        }

        /// <summary> the place on the road nearest to the point, blocked roads included </summary>
        public static PointRoadPosition GetNearestRoad(int X, int Y)
        {
            return Snap(Loaded(), X, Y, null);
        }

        /// <summary>
        /// The best way from the start point to the finish point, each taken at its place on the
        /// nearest road whose ID_Road is not in NoEntryRoadIds, over roads not in it: MinTime by
        /// Length / Speed, MinDistance and OnlyPedestrian (every road may be walked) by Length.
        /// NoEntryRoadIds is only read. Option is not used (every caller passes false).
        /// </summary>
        public static RoutePart GetBestRoutePart_PFA(int sX, int sY, int fX, int fY, PathSelectType Type, ref int[] NoEntryRoadIds, bool Option)
        {
            Network N = Loaded();
            HashSet<int> Blocked = new HashSet<int>(NoEntryRoadIds ?? new int[0]);
            PointRoadPosition S = Snap(N, sX, sY, Blocked), F = Snap(N, fX, fY, Blocked);
            RoutePart Part = new RoutePart();
            Part.StartTrack = Part.FinishTrack = new PointI32[0];
            Part.Nodes = new int[0];
            if (S == null || F == null)
            {
                // every road is blocked: the part still names the nearest roads
                Part.StartRoad = Snap(N, sX, sY, null).Road;
                Part.FinishRoad = Snap(N, fX, fY, null).Road;
                Part.Message = RoutePartMessage.UnbuildableRoute;
                return Part;
            }
            Part.StartRoad = S.Road;
            Part.FinishRoad = F.Road;
            if (S.Road == F.Road)
            {
                List<PointI32> Track = new List<PointI32>();
                Add(Track, S.Point);
                PointI32[] L = S.Road.Figure[0];
                if (S.Share <= F.Share)
                    for (int g = S.Segment + 1; g <= F.Segment; g++) Add(Track, L[g]);
                else
                    for (int g = S.Segment; g > F.Segment; g--) Add(Track, L[g]);
                Add(Track, F.Point);
                Part.StartTrack = Track.ToArray();
                Part.StartTrackLength = Math.Abs(S.Share - F.Share) * S.Road.Length;
                return Part;
            }

            // Dijkstra from the start road's two ends, each reached at the cost of the start's
            // share of the road, to the finish road's ends plus the cost on to the finish point.
            int s = S.Index, f = F.Index;
            double[] Cost = new double[N.Nodes.Length];
            int[] Previous = new int[N.Nodes.Length];
            for (int n = 0; n < Cost.Length; n++)
            {
                Cost[n] = double.PositiveInfinity;
                Previous[n] = -1;
            }
            SortedSet<(double, int)> Queue = new SortedSet<(double, int)>();
            Reach(Cost, Queue, N.First[s], S.Share * Weight(S.Road, Type));
            Reach(Cost, Queue, N.Last[s], (1 - S.Share) * Weight(S.Road, Type));
            double Best = double.PositiveInfinity, Rest = Weight(F.Road, Type);
            int End = -1;
            while (Queue.Count > 0)
            {
                (double, int) Min = Queue.Min;
                Queue.Remove(Min);
                int u = Min.Item2;
                if (Min.Item1 >= Best) break;
                if (u == N.First[f] && Min.Item1 + F.Share * Rest < Best)
                {
                    Best = Min.Item1 + F.Share * Rest;
                    End = u;
                }
                if (u == N.Last[f] && Min.Item1 + (1 - F.Share) * Rest < Best)
                {
                    Best = Min.Item1 + (1 - F.Share) * Rest;
                    End = u;
                }
                for (int k = 0; k < N.Next[u].Length; k++)
                {
                    Road R = N.Roads[N.Next[u][k]];
                    int v = N.NextNode[u][k];
                    if (!Blocked.Contains(R.ID_Road) && Reach(Cost, Queue, v, Min.Item1 + Weight(R, Type))) Previous[v] = u;
                }
            }
            if (End == -1)
            {
                Part.Message = RoutePartMessage.UnbuildableRoute;
                return Part;
            }

            List<int> Nodes = new List<int>();
            for (int n = End; n != -1; n = Previous[n]) Nodes.Add(n);
            Nodes.Reverse();
            Part.Nodes = Nodes.ToArray();
            bool StartToFirst = Nodes[0] == N.First[s] && (Nodes[0] != N.Last[s] || S.Share <= 0.5);
            bool FinishFromFirst = End == N.First[f] && (End != N.Last[f] || F.Share <= 0.5);
            Part.StartTrack = Track(S, StartToFirst);
            Part.StartTrackLength = (StartToFirst ? S.Share : 1 - S.Share) * S.Road.Length;
            Part.FinishTrack = Track(F, FinishFromFirst);
            Array.Reverse(Part.FinishTrack);
            Part.FinishTrackLength = (FinishFromFirst ? F.Share : 1 - F.Share) * F.Road.Length;
            return Part;
        }

        static Network Loaded()
        {
            Network N = Net;
            if (N == null || N.Roads.Length == 0) throw new InvalidOperationException("pfa_engine: no road network is loaded");
            return N;
        }

        /// <summary> the cost of a whole road: metres, or metres per km/h for MinTime </summary>
        static double Weight(Road R, PathSelectType Type)
        {
            if (Type != PathSelectType.MinTime) return R.Length;
            return R.Length / (R.Speed > 0 ? R.Speed : SlowestSpeed);
        }

        /// <summary> lowers node n's cost to c if that is lower; true if it did </summary>
        static bool Reach(double[] Cost, SortedSet<(double, int)> Queue, int n, double c)
        {
            if (c >= Cost[n]) return false;
            Queue.Remove((Cost[n], n));
            Cost[n] = c;
            Queue.Add((c, n));
            return true;
        }

        /// <summary> the nearest place on a road not blocked (Blocked null: on any road); null if none </summary>
        static PointRoadPosition Snap(Network N, int X, int Y, HashSet<int> Blocked)
        {
            PointRoadPosition Best = null;
            double BestQ = double.PositiveInfinity, BestT = 0;
            for (int r = 0; r < N.Roads.Length; r++)
            {
                Road R = N.Roads[r];
                if (Blocked != null && Blocked.Contains(R.ID_Road)) continue;
                PointI32[] L = R.Figure[0];
                for (int i = 0; i < Math.Max(1, L.Length - 1); i++)
                {
                    PointI32 A = L[i], B = L[Math.Min(i + 1, L.Length - 1)];
                    double dx = B.X - A.X, dy = B.Y - A.Y, Q = dx * dx + dy * dy;
                    double t = Q == 0 ? 0 : Math.Max(0, Math.Min(1, ((X - A.X) * dx + (Y - A.Y) * dy) / Q));
                    double d = Sq(A.X + t * dx - X) + Sq(A.Y + t * dy - Y);
                    if (d >= BestQ) continue;
                    BestQ = d;
                    BestT = t;
                    Best = new PointRoadPosition();
                    Best.Road = R;
                    Best.Index = r;
                    Best.Segment = i;
                    Best.Point = new PointI32((int)Math.Round(A.X + t * dx), (int)Math.Round(A.Y + t * dy));
                }
            }
            if (Best == null) return null;
            PointI32[] F = Best.Road.Figure[0];
            double Along = 0, Total = 0;
            for (int i = 1; i < F.Length; i++)
            {
                double Segment = Math.Sqrt(Sq(F[i].X - F[i - 1].X) + Sq(F[i].Y - F[i - 1].Y));
                if (i - 1 < Best.Segment) Along += Segment;
                if (i - 1 == Best.Segment) Along += BestT * Segment;
                Total += Segment;
            }
            Best.Share = Total > 0 ? Along / Total : 0;
            return Best;
        }

        /// <summary> the line from the place to the first (ToFirst) or the last point of its road </summary>
        static PointI32[] Track(PointRoadPosition P, bool ToFirst)
        {
            PointI32[] L = P.Road.Figure[0];
            List<PointI32> Track = new List<PointI32>();
            Add(Track, P.Point);
            if (ToFirst)
                for (int g = P.Segment; g >= 0; g--) Add(Track, L[g]);
            else
                for (int g = P.Segment + 1; g < L.Length; g++) Add(Track, L[g]);
            return Track.ToArray();
        }

        static void Add(List<PointI32> Track, PointI32 P)
        {
            if (Track.Count == 0 || Track[Track.Count - 1].X != P.X || Track[Track.Count - 1].Y != P.Y) Track.Add(P);
        }

        static double Sq(double V)
        {
            return V * V;
        }
    }
}
