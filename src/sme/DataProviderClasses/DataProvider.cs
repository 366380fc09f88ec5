using System;
using System.Collections.Generic;
using System.IO;
using DGL.GEO.TMS;
using DGL.MCT.TMS;

namespace sme.DataProviderClasses
{
    /// <summary>
    /// Holds the map store; Coordinator.Initialize creates it.
    /// </summary>
    public static class DataProvider
    {
        public static TMS_Store TMS_Store;
    }

    /// <summary>
    /// The map in memory, in zoom-18 pixels: the drawn layers, the road network (List_Nodes; a
    /// node's number is its index, its roads are the routable Road objects, also drawn through
    /// Collection_Roads_NS), POIs, labels per language and public transport routes.
    /// </summary>
    public class TMS_Store
    {
        public PolyLineCollection<PolyLineObject> Collection_Green = new PolyLineCollection<PolyLineObject>();
        public PolyLineCollection<PolyLineObject> Collection_Water = new PolyLineCollection<PolyLineObject>();
        public PolyLineCollection<PolyLineObject> Collection_Streams = new PolyLineCollection<PolyLineObject>();
        public PolyLineCollection<PolyLineObject> Collection_Railways = new PolyLineCollection<PolyLineObject>();
        public PolyLineCollection<PolyLineObject> Collection_Borders = new PolyLineCollection<PolyLineObject>();
        /// <summary> footprints, drawn flat </summary>
        public BuildingCollection Collection_Buildings = new BuildingCollection();
        /// <summary> footprints and picture buildings, drawn in 3D </summary>
        public BuildingCollection Collection_Buildings_3D = new BuildingCollection();
        public PolyLineCollection<Road_NS> Collection_Roads_NS = new PolyLineCollection<Road_NS>();
        public POICollection Collection_POIs = new POICollection();
        public List<Node> List_Nodes = new List<Node>();
        public List<PTR> List_PTR = new List<PTR>();
        public List<TextLabel> Text_Container_S_1_az = new List<TextLabel>();
        public List<TextLabel> Text_Container_S_1_ru = new List<TextLabel>();
        public List<TextLabel> Text_Container_S_1_en = new List<TextLabel>();

        StreamWriter Logger;

        /// <summary> from now on, messages go to tms_store.log in the folder </summary>
        public void ActivateMessageLogger(string Folder)
        {
            Directory.CreateDirectory(Folder);
            Logger = new StreamWriter(Folder + "tms_store.log", true);
            Logger.AutoFlush = true;
        }

        /// <summary> writes a line to the message log, if one is active </summary>
        public void Message(string Text)
        {
            if (Logger == null) return;
            lock (Logger) Logger.WriteLine(DateTime.Now.ToString("s") + " " + Text);
        }

        /// <summary>
        /// Adds the map's footprints to the 3D set (which already holds the picture buildings)
        /// and indexes it again.
        /// </summary>
        public void doasn_map_index_buildings3D()
        {
            foreach (Building[] Block in Collection_Buildings.Get_DataByXY(int.MinValue, int.MaxValue, int.MinValue, int.MaxValue, 18))
                Collection_Buildings_3D.AddBuildings(new List<Building>(Block));
            Collection_Buildings_3D.BuildIndexes();
        }

        /// <summary>
        /// What lies at a point given in metres (EPSG:3857) at a zoom (0 = not given, taken as
        /// 17): the nearest POI shown at that zoom within 8 screen pixels, the footprint holding
        /// the point and the nearest road within 8 screen pixels, in that order, each if found.
        /// </summary>
        public object[] getinfo_WhatIsHere(double X, double Y, byte Zoom)
        {
            if (Zoom < 4 || Zoom > 18) Zoom = 17;
            int px = 0, py = 0;
            TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref X, ref Y, ref px, ref py, 18);
            int r = 8 << (18 - Zoom);
            List<object> Result = new List<object>();

            POI NearPOI = null;
            double Best = (double)r * r;
            foreach (POI[] Block in Collection_POIs.Get_DataByXY(px - r, px + r, py - r, py + r, 18, Zoom))
                foreach (POI P in Block)
                {
                    double d = Sq(P.Graphics.X - px) + Sq(P.Graphics.Y - py);
                    if (d <= Best) { Best = d; NearPOI = P; }
                }
            if (NearPOI != null) Result.Add(NearPOI);

            foreach (Building[] Block in Collection_Buildings.Get_DataByXY(px, px, py, py, 18))
                foreach (Building B in Block)
                    if (Inside(B.Figure, px, py)) { Result.Add(B); break; }

            Road_NS NearRoad = null;
            Best = (double)r * r;
            foreach (Road_NS[] Block in Collection_Roads_NS.Get_DataByXY(px - r, px + r, py - r, py + r, 18))
                foreach (Road_NS R in Block)
                {
                    PointI32[] L = R.Figure[0];
                    for (int i = 1; i < L.Length; i++)
                    {
                        double d = SegmentDistanceQ(L[i - 1], L[i], px, py);
                        if (d <= Best) { Best = d; NearRoad = R; }
                    }
                }
            if (NearRoad != null) Result.Add(NearRoad);

            return Result.ToArray();
        }

        static double Sq(double V)
        {
            return V * V;
        }

        /// <summary> squared distance from (X, Y) to the segment A-B </summary>
        static double SegmentDistanceQ(PointI32 A, PointI32 B, int X, int Y)
        {
            double dx = B.X - A.X, dy = B.Y - A.Y;
            double L = dx * dx + dy * dy;
            double t = L == 0 ? 0 : Math.Max(0, Math.Min(1, ((X - A.X) * dx + (Y - A.Y) * dy) / L));
            return Sq(A.X + t * dx - X) + Sq(A.Y + t * dy - Y);
        }

        /// <summary> even-odd test over all rings, so a courtyard is outside </summary>
        static bool Inside(PointI32[][] Rings, int X, int Y)
        {
            bool In = false;
            foreach (PointI32[] P in Rings)
                for (int i = 0, j = P.Length - 1; i < P.Length; j = i++)
                    if ((P[i].Y > Y) != (P[j].Y > Y) && X < (double)(P[j].X - P[i].X) * (Y - P[i].Y) / (P[j].Y - P[i].Y) + P[i].X)
                        In = !In;
            return In;
        }
    }
}
