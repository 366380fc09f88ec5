using DGL.MCT.TMS;

namespace pfa_api
{
    /// <summary> what a route part is the best of: time (car), length (car) or length on foot </summary>
    public enum PathSelectType
    {
        MinTime,
        MinDistance,
        OnlyPedestrian
    }

    /// <summary> None for a route; UnbuildableRoute when no way joins the two points </summary>
    public enum RoutePartMessage
    {
        None,
        UnbuildableRoute
    }

    /// <summary>
    /// A place on a road: the road and, for the engine, the road's number in its network, the
    /// point of its line nearest to the given point, the index of the line's point before it
    /// (Segment) and the part of the line's pixel length from its first point to it (Share).
    /// </summary>
    public class PointRoadPosition
    {
        public Road Road;
        internal int Index;
        internal PointI32 Point;
        internal int Segment;
        internal double Share;
    }

    /// <summary>
    /// One leg of a route, from a point to the next, in zoom-18 pixels and metres. StartTrack runs
    /// along StartRoad from the point's place on it to Nodes[0], FinishTrack along FinishRoad from
    /// the last node to the finish point's place; Nodes are List_Nodes indexes in travel order,
    /// each two joined by the first road they share. The length of the leg is StartTrackLength,
    /// the roads between the nodes and FinishTrackLength. When both points lie on one road, Nodes
    /// is empty and StartTrack/StartTrackLength hold the whole leg. An UnbuildableRoute part still
    /// has its roads, and empty nodes and tracks.
    /// </summary>
    public class RoutePart
    {
        public PointI32[] StartTrack;
        public PointI32[] FinishTrack;
        public Road StartRoad;
        public Road FinishRoad;
        public int[] Nodes;
        public double StartTrackLength;
        public double FinishTrackLength;
        public RoutePartMessage Message;
    }
}
