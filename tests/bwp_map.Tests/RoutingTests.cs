/*
 * Plans routes on the sample map the way the calcroute command does and checks GraphicalMarkers'
 * outputs for them. Flags are built in whole metres and converted to zoom-18 pixels for
 * pfa_engine, and each consecutive pair of start, stops and finish becomes one RoutePart. The map
 * is loaded once in the static constructor, and its store is put back before every test. Helpers
 * rebuild each part's road list from the roads its nodes share, so lengths can be compared with
 * the ground length of the drawn line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using bwp.integration.culture;
using DGL.GEO.TMS;
using DGL.MCT.TMS;
using dorsafen.bll;
using pfa_api;
using sme.CoordinatorClasses;
using sme.DataProviderClasses;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary> GraphicalMarkers' route outputs read the global store, which other test classes load anew </summary>
    [CollectionDefinition("routing", DisableParallelization = true)]
    public class RoutingCollection { }

    /// <summary>
    /// Route planning on the sample map as cm=calcroute does it (flags in metres, zoom-18 pixels
    /// for the engine, one part per pair of points) and GraphicalMarkers' outputs of the route.
    /// </summary>
    [Collection("routing")]
    public class RoutingTests
    {
        static readonly TMS_Store S;

        /// <summary>
        /// Runs once for the class: the network is handed to pfa_engine before any test plans a
        /// route, and the loaded store is captured before another class can replace it.
        /// </summary>
        static RoutingTests()
        {
            Coordinator.Initialize();
            Coordinator.do_map_load_map_file();
            S = DataProvider.TMS_Store;
            pfa_engine.LoadNetwork(S);
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this reassignment runs before every test.
        /// </summary>
        public RoutingTests()
        {
            DataProvider.TMS_Store = S;
        }

        /// <summary> a flag as the handlers keep it: whole metres </summary>
        static PointI32 Flag(double Lon, double Lat)
        {
            int x = 0, y = 0;
            double mx = 0, my = 0;
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref Lon, ref Lat, ref x, ref y, 18);
            TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref x, ref y, ref mx, ref my, 18);
            // Convert.ToInt32 rounds to the nearest metre, so a flag can lie up to half a metre
            // from the projected point.
            return new PointI32(Convert.ToInt32(mx), Convert.ToInt32(my));
        }

        static PointI32 Pixel(PointI32 Flag)
        {
            double mx = Flag.X, my = Flag.Y;
            int x = 0, y = 0;
            TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref mx, ref my, ref x, ref y, 18);
            return new PointI32(x, y);
        }

        /// <summary> RequestHandlerGraphicalEngine's cm=calcroute </summary>
        static GraphicalMarkers Plan(PathSelectType Type, PointI32 Start, PointI32 Finish, PointI32[] Stops = null, PointI32[] NoEntry = null)
        {
            GraphicalMarkers gm = new GraphicalMarkers();
            gm.StartFlag = Start;
            gm.FinishFlag = Finish;
            // Every stop must be accepted, so a refused stop fails the test instead of silently
            // dropping a route part.
            foreach (PointI32 P in Stops ?? new PointI32[0]) Assert.True(gm.AddIFlag(P.X, P.Y));
            gm.NoEntryFlags.AddRange(NoEntry ?? new PointI32[0]);
            // Start, stops and finish in order; n points give n-1 parts, so one stop gives two
            // parts.
            List<PointI32> Points = new List<PointI32> { gm.StartFlag };
            Points.AddRange(gm.IntermFlags);
            Points.Add(gm.FinishFlag);
            // Each no-entry flag becomes the ID of the road nearest its pixel, and the engine
            // avoids those IDs.
            int[] noEntryFlags = gm.NoEntryFlags.Select(f => pfa_engine.GetNearestRoad(Pixel(f).X, Pixel(f).Y).Road.ID_Road).ToArray();
            gm.Routes = new List<RoutePart>();
            for (int i = 1; i < Points.Count; i++)
            {
                PointI32 s = Pixel(Points[i - 1]), f = Pixel(Points[i]);
                // The same noEntryFlags array is passed by ref to every part, so any change the
                // engine makes to it carries into the following parts.
                gm.Routes.Add(pfa_engine.GetBestRoutePart_PFA(s.X, s.Y, f.X, f.Y, Type, ref noEntryFlags, false));
            }
            return gm;
        }

        /// <summary> the road the route's users find between two consecutive nodes </summary>
        static Road Between(int a, int b)
        {
            // Gives null when the two nodes share no road; the first test asserts that this never
            // happens on its routes.
            return S.List_Nodes[a].Roads.FirstOrDefault(r => S.List_Nodes[b].Roads.Contains(r));
        }

        static Road[] Roads(RoutePart P)
        {
            // Skip(1) shifts the sequence, so element i of it has P.Nodes[i] as its predecessor:
            // nodes {6, 4} give Between(6, 4), and a single node gives no roads.
            return P.Nodes.Skip(1).Select((n, i) => Between(P.Nodes[i], n)).ToArray();
        }

        static double Length(RoutePart P)
        {
            // The tracks join the flags to the first and last nodes; with Nodes {1} no road is
            // counted, only the two tracks.
            return P.StartTrackLength + Roads(P).Sum(r => r.Length) + P.FinishTrackLength;
        }

        /// <summary> ground metres of a pixel line at the sample map's latitude </summary>
        static double GroundLength(PointI32[] Line)
        {
            // Metres per zoom-18 pixel: 2π·6378137 m over 256·2^18 pixels is about 0.597 m at the
            // equator, and multiplying by cos 40.37° ≈ 0.762 gives about 0.455 m, so the result
            // only holds near the sample map.
            double Metres = 2 * Math.PI * 6378137.0 / (256 << 18) * Math.Cos(40.37 * Math.PI / 180);
            return Line.Skip(1).Select((p, i) => Math.Sqrt(Math.Pow(p.X - Line[i].X, 2) + Math.Pow(p.Y - Line[i].Y, 2))).Sum() * Metres;
        }

        /// <summary>
        /// The near pair shares one longitude and uses the same latitudes as the on-street flags.
        /// </summary>
        static readonly PointI32 OnNizami = Flag(49.8355, 40.3726), OnNeftchilar = Flag(49.8385, 40.3664);
        static readonly PointI32 NearNizamiHajibeyov = Flag(49.83695, 40.3726), NearNeftchilarHajibeyov = Flag(49.83695, 40.3664);

        [Fact]
        public void ARouteFollowsSharedRoadsAndItsLengthIsTheSumOfItsParts()
        {
            GraphicalMarkers gm = Plan(PathSelectType.MinDistance, OnNizami, OnNeftchilar, new[] { Flag(49.8371, 40.3700) });
            Assert.Equal(2, gm.Routes.Count);
            RoutePart A = gm.Routes[0], B = gm.Routes[1];
            Assert.Equal(new[] { 1 }, A.Nodes);
            Assert.Equal(new[] { 6, 4 }, B.Nodes);
            Assert.Equal("Nizami Street", A.StartRoad.AddressLocator.Street.Name_en);
            Assert.Equal("Neftchilar Avenue", B.FinishRoad.AddressLocator.Street.Name_en);
            Assert.All(gm.Routes, P => Assert.DoesNotContain(null, Roads(P)));
            // Each part's summed road and track lengths must lie within 1% of the ground length of
            // its drawn pixel line.
            Assert.All(gm.Routes, P => Assert.InRange(Length(P) / GroundLength(gm.route_2_PointArray(P)), 0.99, 1.01));
            Assert.InRange(Length(A) + Length(B), 915, 930);
            string Finish = gm.routeDoc_2_PDF(Cultures.EN, true).Nodes.Last().Text;
            // The PDF's last node reports the total rounded to whole metres, here between 915 and
            // 930.
            Assert.Equal("Finish: (Total Length: " + Math.Round(Length(A) + Length(B)) + " m.) Neftchilar Avenue", Finish);
        }

        [Fact]
        public void DirectionsTurnFromOneStreetToTheOtherInEachLanguage()
        {
            GraphicalMarkers gm = Plan(PathSelectType.MinDistance, OnNizami, OnNeftchilar);
            double Total = Math.Round(Length(gm.Routes[0]));
            // routeDoc_2_JScript is expected to give the same <h4> header as routeDoc_2_HTML, so
            // English is checked through it.
            string az = gm.routeDoc_2_HTML(Cultures.AZ, true), ru = gm.routeDoc_2_HTML(Cultures.RU, true), en = gm.routeDoc_2_JScript(Cultures.EN, true);
            Assert.Contains("Dön: Nizami küçəsi - Üzeyir Hacıbəyov küçəsi", az);
            Assert.Contains("Dön: Üzeyir Hacıbəyov küçəsi - Neftçilər prospekti", az);
            Assert.Contains("Повернуть: улица Низами - улица Узеира Гаджибекова", ru);
            Assert.Contains("Turn: Nizami Street - Uzeyir Hajibeyov Street", en);
            Assert.Contains("Go: (668 m.) Uzeyir Hajibeyov Street", en);
            // Each road's time counts, the one turned onto too: Hajibeyov Street's 668 m at 15 km/h take 2.7 minutes.
            Assert.StartsWith("<h4>Ümumi məsafə : " + Total + " m.<br/>Ümumi vaxt : 3 dəq.", az);
            Assert.StartsWith("<h4>Общая длина : " + Total + " м.<br/>Время в пути : 3 мин.", ru);
            Assert.StartsWith("<h4>Total Length : " + Total + " m.<br/>Travel time : 3 min.", en);
            Assert.Equal("Travel time : 3 min. (For ideal traffic condition)", gm.routeDoc_2_PDF(Cultures.EN, true).TotalDuration);
        }

        [Fact]
        public void ANoEntryRoadIsAvoidedAndWhenItIsTheOnlyWayThePartIsUnbuildable()
        {
            PointI32 OnLowerHajibeyov = Flag(49.8371, 40.3680);
            // One flag on lower Hajibeyov Street bars road 7, so the part still builds but
            // detours, coming out between 1100 and 1200 m.
            RoutePart P = Plan(PathSelectType.MinDistance, OnNizami, OnNeftchilar, null, new[] { OnLowerHajibeyov }).Routes[0];
            Assert.Equal(RoutePartMessage.None, P.Message);
            Assert.DoesNotContain(Roads(P), r => r.ID_Road == 7);
            Assert.InRange(Length(P), 1100, 1200);

            GraphicalMarkers gm = Plan(PathSelectType.MinDistance, OnNizami, OnNeftchilar, null,
                new[] { Flag(49.8342, 40.3695), Flag(49.8385, 40.3725), Flag(49.8371, 40.3710) });   // Behbudov, Nizami east, Hajibeyov north
            P = gm.Routes[0];
            // An unbuildable part keeps its start and finish roads but has no nodes, so the line
            // and the script get no points while the directions still name both streets.
            Assert.Equal(RoutePartMessage.UnbuildableRoute, P.Message);
            Assert.Equal(1, P.StartRoad.ID_Road);
            Assert.Equal("Neftchilar Avenue", P.FinishRoad.AddressLocator.Street.Name_en);
            Assert.Empty(P.Nodes);
            Assert.Empty(gm.route_2_PointArray());
            Assert.DoesNotContain("PtsRoute[0]", gm.route_2_JScript());
            Assert.Contains("Turn: Nizami Street - Neftchilar Avenue", gm.routeDoc_2_HTML(Cultures.EN, true));
        }

        [Fact]
        public void MinTimeGoesRoundByTheAvenuesWhereMinDistanceTakesHajibeyovStreet()
        {
            RoutePart Shortest = Plan(PathSelectType.MinDistance, NearNizamiHajibeyov, NearNeftchilarHajibeyov).Routes[0];
            RoutePart Fastest = Plan(PathSelectType.MinTime, NearNizamiHajibeyov, NearNeftchilarHajibeyov).Routes[0];
            RoutePart Walking = Plan(PathSelectType.OnlyPedestrian, NearNizamiHajibeyov, NearNeftchilarHajibeyov).Routes[0];
            // MinDistance goes 1→6→4, about 670 m; MinTime goes 1→2→7→5→4, about 1185 m;
            // pedestrian routing is expected to pick the shortest route's nodes.
            Assert.Equal(new[] { 1, 6, 4 }, Shortest.Nodes);
            Assert.Equal(new[] { 1, 2, 7, 5, 4 }, Fastest.Nodes);
            Assert.Equal(Shortest.Nodes, Walking.Nodes);
            Assert.InRange(Length(Shortest), 660, 690);
            Assert.InRange(Length(Fastest), 1170, 1200);
        }

        [Fact]
        public void GraphicalMarkersGiveTheRouteThroughTheEngine()
        {
            GraphicalMarkers gm = Plan(PathSelectType.MinTime, OnNizami, OnNeftchilar, new[] { Flag(49.8371, 40.3700) });
            PointI32[] Line = gm.route_2_PointArray();
            // Only X is checked, to within 2 pixels of the start and finish flags.
            Assert.InRange(Line[0].X - Pixel(OnNizami).X, -2, 2);
            Assert.InRange(Line.Last().X - Pixel(OnNeftchilar).X, -2, 2);
            Assert.InRange(GroundLength(Line), 0.99 * gm.Routes.Sum(Length), 1.01 * gm.Routes.Sum(Length));

            string Script = gm.route_2_JScript();
            // The script writes points in metres, the flag's own X, whereas route_2_PointArray
            // gives pixels.
            Assert.Contains("PtsRoute[0]=new OpenLayers.Geometry.Point(" + OnNizami.X + ", ", Script);
            Assert.Contains("map_layer_mct_vector.addFeatures([curveFeature]);", Script);

            string Html = gm.routeDoc_2_JScript(Cultures.EN, true);
            // Above a kilometre, the total is shown in km with one decimal.
            Assert.StartsWith("<h4>Total Length : 1.2 km.<br/>Travel time : ", Html);
            // Start, stop and finish are lettered A, B, C in the HTML and 1, 2, 3 in the PDF
            // nodes.
            foreach (string Letter in new[] { "A", "B", "C" }) Assert.Contains("<div class='mr_text_abc'>" + Letter + "</div>", Html);
            Assert.Contains("mr_block_even", gm.routeDoc_2_HTML(Cultures.EN, true));

            RouteReportDescription Walk = gm.routeDoc_2_PDF(Cultures.AZ, false);
            Assert.Equal("Ümumi məsafə : 1.2 km.", Walk.TotalDistance);
            Assert.Equal(new[] { 1, 2, 3 }, Walk.Nodes.Where(n => n.Letter > 0).Select(n => n.Letter));
            Assert.Equal("Start: Nizami küçəsi", Walk.Nodes[0].Text);
        }

        [Fact]
        public void ConcurrentSearchesGiveTheSameRoutesAsOneByOne()
        {
            PointI32[] Points = { OnNizami, OnNeftchilar, NearNizamiHajibeyov, NearNeftchilarHajibeyov, Flag(49.8371, 40.3700) };
            // i % 3 cycles through the first three PathSelectType values, and start and finish are
            // Points[i % 5] and Points[(i / 5 + i + 1) % 5]: i = 7 gives 2 and (1 + 8) % 5 = 4,
            // and for i in 20–24 and 45–49 the two indices match.
            Func<int, string> Search = i =>
            {
                PathSelectType Type = (PathSelectType)(i % 3);
                return string.Join(",", Plan(Type, Points[i % 5], Points[(i / 5 + i + 1) % 5]).Routes[0].Nodes);
            };
            string[] Serial = Enumerable.Range(0, 60).Select(Search).ToArray();
            string[] Together = new string[60];
            // 600 parallel searches share the engine; only the first 60 results are kept, the rest
            // add load, and all 60 must match the serial results in order.
            Parallel.For(0, 600, i => { if (i < 60) Together[i] = Search(i); else Search(i % 60); });
            Assert.Equal(Serial, Together);
        }

        [Fact]
        public void AStopOverTooNearAnotherIsRefusedAndRemoveFlagTakesStopOversFirst()
        {
            GraphicalMarkers gm = new GraphicalMarkers();
            Assert.True(gm.AddIFlag(1000, 1000));
            // An offset of 12 and 15 (about 19.2 apart) is refused, while 12 and 16 (exactly 20)
            // is accepted.
            Assert.False(gm.AddIFlag(1012, 1015));
            Assert.True(gm.AddIFlag(1012, 1016));
            // Moving a stop to one unit off another is refused, and a single stop is expected to
            // remain.
            Assert.False(gm.EditIFlag(1001, 1001, 1));
            Assert.Single(gm.IntermFlags);
            gm.StartFlag = new PointI32(1005, 1005);
            // The stop at (1000, 1000) goes first although the start flag is nearer to (1003,
            // 1003); the next call clears the start flag, leaving X at 0.
            gm.RemoveFlag(1003, 1003);
            Assert.Empty(gm.IntermFlags);
            Assert.Equal(1005, gm.StartFlag.X);
            gm.RemoveFlag(1003, 1003);
            Assert.Equal(0, gm.StartFlag.X);
        }
    }
}
