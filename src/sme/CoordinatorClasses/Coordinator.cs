/*
 * Builds the in-memory map in DataProvider.TMS_Store from an XML map file and a POI display
 * settings file. Initialize must run first, because do_map_load_map_file reads the store from
 * DataProvider and only adds to it. Loading follows a fixed order: street names, nodes, roads that
 * link nodes by id, buildings, POIs, labels, area and line layers, and routes. After that it
 * indexes the layer, building, road and POI collections. Every position arrives as
 * longitude/latitude text and goes through shared parsing helpers that project it to zoom-18
 * pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using DGL.GEO.TMS;
using DGL.MCT.TMS;
using sme.DataProviderClasses;
using Support.config;

namespace sme.CoordinatorClasses
{
    /// <summary>
    /// Creates the map store and fills it from the map file (format: the comment at the top of
    /// bwp_map\maps\baku_centre.xml) and the POI display settings (config\display_poi.xml).
    /// </summary>
    public static class Coordinator
    {
        /// <summary> an empty store, ready for the logger and the map file </summary>
        public static void Initialize()
        {
            // Any earlier store and its contents are dropped; the loader below fills this
            // instance.
            DataProvider.TMS_Store = new TMS_Store();
        }

        /// <summary> loads ssToolSettings.mapFile into the store and indexes it </summary>
        public static void do_map_load_map_file()
        {
            TMS_Store S = DataProvider.TMS_Store;
            XmlDocument X = new XmlDocument();
            // With no resolver, the loader does not fetch external DTDs or entities that the file
            // refers to.
            X.XmlResolver = null;
            X.Load(ssToolSettings.mapFile);
            // Display settings are read first because each POI looks up its records by (type << 8)
            // + subtype.
            Dictionary<int, POIDisplayRecord[]> Display = ReadDisplayRecords(ssToolSettings.poiDisplaySettingsFile);

            // Street ids must be unique, since Add throws on a duplicate. A road or building
            // naming an unknown street id throws at its dictionary lookup.
            Dictionary<string, MultiLangName> Streets = new Dictionary<string, MultiLangName>();
            foreach (XmlNode N in X.SelectNodes("settings/streets/street"))
                Streets.Add(Attr(N, "id"), Names(N));

            // These three lists run parallel to List_Nodes. They hold each node's raw lon/lat for
            // road geometry and length, and the roads gathered for it until all roads are read.
            Dictionary<string, int> NodeIndex = new Dictionary<string, int>();
            List<double[]> NodeAt = new List<double[]>();
            List<List<Road>> NodeRoads = new List<List<Road>>();
            foreach (XmlNode N in X.SelectNodes("settings/nodes/node"))
            {
                // The "at" attribute uses the ring syntax; only its first point is taken.
                double[] At = Rings(Attr(N, "at"))[0][0];
                PointI32 P = Pixel(At);
                // The count is read before the Add below, so the stored index equals the node's
                // position in List_Nodes. A duplicate node id throws.
                NodeIndex.Add(Attr(N, "id"), S.List_Nodes.Count);
                NodeAt.Add(At);
                NodeRoads.Add(new List<Road>());
                S.List_Nodes.Add(new Node(P.X, P.Y));
            }

            foreach (XmlNode N in X.SelectNodes("settings/roads/road"))
            {
                int From = NodeIndex[Attr(N, "from")], To = NodeIndex[Attr(N, "to")];
                List<double[]> Line = new List<double[]>();
                // The polyline runs from the from-node, through the optional "via" points (first
                // ring only), to the to-node, so its ends always sit on the nodes.
                Line.Add(NodeAt[From]);
                if (Attr(N, "via") != null) Line.AddRange(Rings(Attr(N, "via"))[0]);
                Line.Add(NodeAt[To]);
                MultiLangName Street = Attr(N, "street") == null ? null : Streets[Attr(N, "street")];
                // An explicit length attribute wins. Otherwise the length is computed from the
                // lon/lat line, not from the projected pixels.
                double Length = Attr(N, "length") == null ? GroundLength(Line) : Number(Attr(N, "length"));
                // A road without a street gets an empty three-language name for drawing, while its
                // AddressLocator still receives null.
                Road R = new Road(new PointI32[][] { Pixels(Line) }, (int)Number(Attr(N, "level")), Street ?? new MultiLangName("", "", ""),
                    new AddressLocator(Street, null), Length, Number(Attr(N, "speed")), (int)Number(Attr(N, "id")));
                // Each road is recorded at both ends; a road whose from and to are the same node
                // appears twice in that node's list.
                NodeRoads[From].Add(R);
                NodeRoads[To].Add(R);
                S.Collection_Roads_NS.Add(R);
            }
            // Arrays are assigned only after every road is read, so each node sees all roads
            // touching it.
            for (int i = 0; i < S.List_Nodes.Count; i++)
                S.List_Nodes[i].Roads = NodeRoads[i].ToArray();

            foreach (XmlNode N in X.SelectNodes("settings/buildings/building"))
            {
                MultiLangName Street = Attr(N, "street") == null ? null : Streets[Attr(N, "street")];
                // A building with no storeys attribute counts as 1 storey; one with no number gets
                // an empty house number.
                S.Collection_Buildings.Add(new Building(Figure(Attr(N, "points")), (int)Number(Attr(N, "storeys") ?? "1"),
                    new AddressLocator(Street, Attr(N, "number") ?? "")));
            }

            foreach (XmlNode N in X.SelectNodes("settings/pois/poi"))
            {
                POI P = new POI();
                P.ID_Index = (int)Number(Attr(N, "id"));
                P.ID_POI = new Guid(Attr(N, "guid"));
                P.Type_ = (int)Number(Attr(N, "type"));
                P.SubType_ = (int)Number(Attr(N, "subtype"));
                P.MCTType = Attr(N, "mct");
                P.Name = Names(N);
                P.Graphics = Pixel(Rings(Attr(N, "at"))[0][0]);
                // The key uses the same formula as ReadDisplayRecords. For example, type 3 and
                // subtype 5 give 768 + 5 = 773. Keys stay distinct only while subtypes are below
                // 256.
                if (!Display.TryGetValue((P.Type_ << 8) + P.SubType_, out P.DisplayRecords))
                {
                    S.Message("POI " + P.ID_POI + ": no display settings for type " + P.Type_ + "/" + P.SubType_ + ", hidden");
                    // This array has one slot per zoom 0..18, all null, so the POI has no display
                    // record at any zoom. The message is written only when a logger is active.
                    P.DisplayRecords = new POIDisplayRecord[19];
                }
                S.Collection_POIs.Add(P);
            }

            foreach (XmlNode N in X.SelectNodes("settings/labels/label"))
            {
                // Only the first ring is the anchor. All three language lists get the same anchor
                // and angle, so entry i in each describes the same label.
                PointI32[] Anchor = Figure(Attr(N, "points"))[0];
                float Angle = (float)Number(Attr(N, "angle") ?? "0");
                S.Text_Container_S_1_az.Add(new TextLabel(Attr(N, "az"), Anchor, Angle));
                S.Text_Container_S_1_ru.Add(new TextLabel(Attr(N, "ru"), Anchor, Angle));
                S.Text_Container_S_1_en.Add(new TextLabel(Attr(N, "en"), Anchor, Angle));
            }

            ReadLayer(X, "settings/green/area", S.Collection_Green);
            ReadLayer(X, "settings/water/area", S.Collection_Water);
            ReadLayer(X, "settings/streams/line", S.Collection_Streams);
            ReadLayer(X, "settings/railways/line", S.Collection_Railways);
            ReadLayer(X, "settings/borders/line", S.Collection_Borders);

            foreach (XmlNode N in X.SelectNodes("settings/ptrs/ptr"))
                S.List_PTR.Add(new PTR(Names(N)));

            // Indexes are built only after every object has been added.
            S.Collection_Green.BuildIndexes(64);
            S.Collection_Water.BuildIndexes(64);
            S.Collection_Streams.BuildIndexes(64);
            S.Collection_Railways.BuildIndexes(64);
            S.Collection_Borders.BuildIndexes(64);
            S.Collection_Buildings.BuildIndexes(64);
            S.Collection_Roads_NS.BuildIndexes(64);
            S.Collection_POIs.BuildIndexes(64);
            // Road and building counts come from running the XPath queries again.
            S.Message("map " + ssToolSettings.mapFile + ": " + S.List_Nodes.Count + " nodes, " + X.SelectNodes("settings/roads/road").Count + " roads, "
                + X.SelectNodes("settings/buildings/building").Count + " buildings, " + S.Collection_POIs.POIs.Length + " POIs");
        }

        /// <summary>
        /// Display records per (type &lt;&lt; 8) + subtype from the POI display settings: each child
        /// of poi_subtype is a record for zooms zmin..zmax, with the poi_type's layer key, the icon
        /// (a file in ssToolSettings.poiIconsPath; null when missing) and, when font is given, the
        /// label's font, size, shift dx/dy, text and border colours and border width bsize.
        /// </summary>
        static Dictionary<int, POIDisplayRecord[]> ReadDisplayRecords(string FileName)
        {
            // Each icon file is loaded at most once and shared by every record naming it. A
            // missing file is cached as null, so later records also get null without touching the
            // disk.
            Dictionary<int, POIDisplayRecord[]> Result = new Dictionary<int, POIDisplayRecord[]>();
            Dictionary<string, Image> Icons = new Dictionary<string, Image>();
            XmlDocument X = new XmlDocument();
            X.XmlResolver = null;
            X.Load(FileName);
            foreach (XmlNode N in X.SelectNodes("settings/poi_type/poi_subtype"))
            {
                // One slot per zoom level 0..18.
                POIDisplayRecord[] Records = new POIDisplayRecord[19];
                foreach (XmlNode Show in N.SelectNodes("*"))
                {
                    POIDisplayRecord D = new POIDisplayRecord();
                    // The layer key comes from the enclosing poi_type, not from the child or the
                    // subtype.
                    D.Key = (byte)Number(Attr(N.ParentNode, "key"));
                    string Icon = Attr(Show, "icon");
                    if (Icon != null && !Icons.TryGetValue(Icon, out D.Image))
                    {
                        string Path = ssToolSettings.poiIconsPath + Icon;
                        Icons[Icon] = D.Image = File.Exists(Path) ? Image.FromStream(File.OpenRead(Path)) : null;
                    }
                    if (Attr(Show, "font") != null)
                    {
                        D.LabelFont = new Font(Attr(Show, "font"), (float)Number(Attr(Show, "size")));
                        D.LabelShiftX = (int)Number(Attr(Show, "dx") ?? "0");
                        D.LabelShiftY = (int)Number(Attr(Show, "dy") ?? "0");
                        D.TextColor = ColorTranslator.FromHtml(Attr(Show, "text"));
                        D.BorderColor = ColorTranslator.FromHtml(Attr(Show, "border"));
                        D.BorderDSize = (float)Number(Attr(Show, "bsize") ?? "0");
                    }
                    // Example: zmin 12 and zmax 25 fill slots 12..18. A later child overwrites an
                    // earlier one on overlapping zooms, and a negative zmin throws an index error.
                    for (int z = (int)Number(Attr(Show, "zmin")); z <= (int)Number(Attr(Show, "zmax")) && z < Records.Length; z++)
                        Records[z] = D;
                }
                // A repeated type/subtype pair replaces the earlier records instead of throwing.
                Result[((int)Number(Attr(N.ParentNode, "value")) << 8) + (int)Number(Attr(N, "value"))] = Records;
            }
            return Result;
        }

        /// <summary> reads the areas or lines at Path into a layer; ltype defaults to 0 </summary>
        static void ReadLayer(XmlDocument X, string Path, PolyLineCollection<PolyLineObject> Layer)
        {
            // Each matched element becomes one object whose rings all come from its points
            // attribute.
            foreach (XmlNode N in X.SelectNodes(Path))
                Layer.Add(new PolyLineObject(Figure(Attr(N, "points")), (int)Number(Attr(N, "ltype") ?? "0")));
        }

        static string Attr(XmlNode N, string Name)
        {
            XmlAttribute A = N.Attributes[Name];
            // A missing attribute gives null, which callers test or replace with ?? defaults.
            // Passing null to Number throws.
            return A == null ? null : A.Value;
        }

        static double Number(string Text)
        {
            // The invariant culture makes "40.4" parse with a dot whatever the machine locale.
            return double.Parse(Text, CultureInfo.InvariantCulture);
        }

        static MultiLangName Names(XmlNode N)
        {
            return new MultiLangName(Attr(N, "az"), Attr(N, "ru"), Attr(N, "en"));
        }

        /// <summary> "lon,lat lon,lat; lon,lat ..." as rings of {lon, lat} </summary>
        static List<double[]>[] Rings(string Text)
        {
            // Example: "49.8,40.3 49.9,40.4; 50,40" gives two rings, the first with two points.
            // Empty pieces from extra whitespace are removed, but each point must hold both
            // values.
            string[] R = Text.Split(';');
            List<double[]>[] Result = new List<double[]>[R.Length];
            for (int i = 0; i < R.Length; i++)
            {
                Result[i] = new List<double[]>();
                foreach (string P in R[i].Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] LonLat = P.Split(',');
                    Result[i].Add(new double[] { Number(LonLat[0]), Number(LonLat[1]) });
                }
            }
            return Result;
        }

        static PointI32 Pixel(double[] LonLat)
        {
            double Lon = LonLat[0], Lat = LonLat[1];
            int x = 0, y = 0;
            // Every coordinate in the store is a spherical Mercator pixel at zoom 18, matching the
            // zoom the store's lookups use.
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref Lon, ref Lat, ref x, ref y, 18);
            return new PointI32(x, y);
        }

        static PointI32[] Pixels(List<double[]> Ring)
        {
            return Ring.ConvertAll(Pixel).ToArray();
        }

        static PointI32[][] Figure(string Text)
        {
            return Array.ConvertAll(Rings(Text), Pixels);
        }

        /// <summary> ground length of a line in metres (the local flat-earth distance per segment) </summary>
        static double GroundLength(List<double[]> Line)
        {
            // Roughly 111319.49 metres per degree along the equator, from the WGS84 equatorial
            // radius times π/180.
            const double MetresPerDegree = 6378137.0 * Math.PI / 180.0;
            double L = 0;
            for (int i = 1; i < Line.Count; i++)
            {
                // The longitude step is scaled by the cosine of the two points' mean latitude (sum
                // × π/360 radians). At 40° the cosine is about 0.766, so 0.01° of longitude counts
                // as about 853 m.
                double dx = (Line[i][0] - Line[i - 1][0]) * Math.Cos((Line[i][1] + Line[i - 1][1]) * Math.PI / 360.0);
                double dy = Line[i][1] - Line[i - 1][1];
                L += Math.Sqrt(dx * dx + dy * dy) * MetresPerDegree;
            }
            return L;
        }
    }
}
