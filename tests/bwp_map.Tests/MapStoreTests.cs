/*
 * Loads the sample map into the shared TMS_Store through the coordinator's start-up calls, with no
 * database, then checks what the store holds and finds. The static constructor runs once for the
 * class, and every test only reads the store S it sets. Helpers turn longitude and latitude into
 * zoom-18 pixels, which Get_DataByXY takes as min x, max x, min y, max y. They can also turn them
 * into metres for getinfo_WhatIsHere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DGL.GEO.TMS;
using DGL.MCT.TMS;
using sme.CoordinatorClasses;
using sme.DataProviderClasses;
using Support.config;
using Xunit;

namespace bwp_map.Tests
{
    public class MapStoreTests
    {
        /// <summary>
        /// Set once by the static constructor after the map file and the 3D building steps have
        /// run.
        /// </summary>
        static readonly TMS_Store S;

        /// <summary> the start-up steps of WebCoordinator that concern the store, without the database </summary>
        static MapStoreTests()
        {
            // The map file is loaded only after Initialize and the logger, and the 3D building
            // calls that follow work on what is in the store by then.
            Coordinator.Initialize();
            DataProvider.TMS_Store.ActivateMessageLogger(ssToolSettings.logsLocationPath);
            Coordinator.do_map_load_map_file();
            DataProvider.TMS_Store.Collection_Buildings_3D.AddBuildings(new List<Building>());
            DataProvider.TMS_Store.Collection_Buildings_3D.BuildIndexes(50);
            DataProvider.TMS_Store.doasn_map_index_buildings3D();
            S = DataProvider.TMS_Store;
        }

        /// <summary>
        /// Projects degrees to zoom-18 pixels. Lon and Lat are value parameters, so passing them by
        /// ref leaves the caller's values unchanged.
        /// </summary>
        static PointI32 Px(double Lon, double Lat)
        {
            int x = 0, y = 0;
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref Lon, ref Lat, ref x, ref y, 18);
            return new PointI32(x, y);
        }

        /// <summary>
        /// Get_DataByXY answers in blocks; this joins them into one array so tests can count items
        /// or pick a single one.
        /// </summary>
        static T[] All<T>(T[][] Blocks)
        {
            return Blocks.SelectMany(b => b).ToArray();
        }

        /// <summary>
        /// Goes through the zoom-18 pixel first, so the metre point falls on that pixel's grid
        /// before the lookup, which is passed 17 as its last argument.
        /// </summary>
        static object[] WhatIsHere(double Lon, double Lat)
        {
            PointI32 P = Px(Lon, Lat);
            double mx = 0, my = 0;
            TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref P.X, ref P.Y, ref mx, ref my, 18);
            return S.getinfo_WhatIsHere(mx, my, 17);
        }

        [Fact]
        public void SampleMapLoads()
        {
            Assert.Equal(8, S.List_Nodes.Count);
            Assert.Equal(7, S.Collection_POIs.POIs.Length);
            // The box 0 to int.MaxValue on both axes takes in every zoom-18 pixel, so these counts
            // cover the whole sample map.
            Assert.Equal(6, All(S.Collection_Buildings.Get_DataByXY(0, int.MaxValue, 0, int.MaxValue, 18)).Length);
            Assert.Equal(6, All(S.Collection_Buildings_3D.Get_DataByXY(0, int.MaxValue, 0, int.MaxValue, 18)).Length);
            Assert.Equal(10, All(S.Collection_Roads_NS.Get_DataByXY(0, int.MaxValue, 0, int.MaxValue, 18)).Length);
            foreach (var Layer in new[] { S.Collection_Green, S.Collection_Water, S.Collection_Streams, S.Collection_Railways, S.Collection_Borders })
                Assert.NotEmpty(Layer.Get_DataByXY(0, int.MaxValue, 0, int.MaxValue, 18, 16));
            // Route names keep the store's order here, unlike the number order of mapmenu.do.
            Assert.Equal(new[] { "5", "12а", "3", "21" }, S.List_PTR.Select(p => p.Name.Name_ru));
            Assert.Equal("КАСПИЙСКОЕ МОРЕ", S.Text_Container_S_1_ru[0].Text);
            Assert.Equal("XƏZƏR DƏNİZİ", S.Text_Container_S_1_az[0].Text);
        }

        [Fact]
        public void RoadsJoinTheirNodesWithSharedStreetsAndMetreLengths()
        {
            Node A = S.List_Nodes[1], B = S.List_Nodes[4];   // Nizami and Neftchilar at Hajibeyov Street
            // Roads 6 and 7 both lie on Hajibeyov Street, one hanging from each crossing, and they
            // share one Street object rather than holding equal copies.
            Road Down = A.Roads.Single(r => r.ID_Road == 6);
            Road Down2 = B.Roads.Single(r => r.ID_Road == 7);
            Assert.Same(Down.AddressLocator.Street, Down2.AddressLocator.Street);
            Assert.Equal("Uzeyir Hajibeyov Street", Down.AddressLocator.Street.Name_en);
            // The figure of road 6 starts exactly at node A.
            Assert.Equal(A.X, Down.Figure[0][0].X);
            Assert.Equal(A.Y, Down.Figure[0][0].Y);
            // The crossings are 877 Mercator metres apart (y 4920222 and 4919345). At latitude
            // 40.37 that is about 877 × 0.762 ≈ 668 ground metres, which lies inside this range.
            Assert.InRange(Down.Length + Down2.Length, 660, 675);
            Assert.Equal(15, Down.Speed);
            // Every road is listed by exactly two nodes, so a road is shared between the nodes
            // that hold it.
            foreach (Node N in S.List_Nodes)
                foreach (Road R in N.Roads)
                    Assert.Equal(2, S.List_Nodes.Count(n => n.Roads.Contains(R)));
        }

        [Fact]
        public void DataByXYGivesWhatLiesInTheBoxOnly()
        {
            // P0 is the north-west corner: its larger latitude gives a smaller pixel y, so P0
            // holds the minima of the box.
            PointI32 P0 = Px(49.8343, 40.3713), P1 = Px(49.8353, 40.3699);   // around Rashid Behbudov 3
            Building[] Found = All(S.Collection_Buildings.Get_DataByXY(P0.X, P1.X, P0.Y, P1.Y, 18));
            Assert.Equal("3", Assert.Single(Found).AddressLocator.HouseNumber);
            // The same box moved 5000 pixels west finds no building. The first box, with 16 as the
            // last argument, finds no POI.
            Assert.Empty(S.Collection_Buildings.Get_DataByXY(P0.X - 5000, P1.X - 5000, P0.Y, P1.Y, 18));
            Assert.Empty(S.Collection_POIs.Get_DataByXY(P0.X, P1.X, P0.Y, P1.Y, 18, 16));
        }

        [Fact]
        public void POIsAreReturnedOnlyAtTheZoomsTheyAreShownAt()
        {
            PointI32 P = Px(49.8343, 40.3688);   // the ATM, shown from zoom 16
            // With 15 as the last argument nothing comes back; with 17 the ATM does. Its display
            // record for 17 has key 7 and a label font, while the record for 16 has no font.
            Assert.Empty(S.Collection_POIs.Get_DataByXY(P.X - 10, P.X + 10, P.Y - 10, P.Y + 10, 18, 15));
            POI Atm = Assert.Single(All(S.Collection_POIs.Get_DataByXY(P.X - 10, P.X + 10, P.Y - 10, P.Y + 10, 18, 17)));
            Assert.Equal(7, Atm.DisplayRecords[17].Key);
            Assert.NotNull(Atm.DisplayRecords[17].LabelFont);
            Assert.Null(Atm.DisplayRecords[16].LabelFont);
        }

        [Fact]
        public void DataByIDFindsAPOIByItsGuid()
        {
            // The ...001 GUID is the bank, the same one the handler tests use. Guid.Empty finds
            // nothing and gives null.
            POI Bank = S.Collection_POIs.Get_DataByID(new Guid("a1b2c3d4-0000-4000-8000-000000000001"));
            Assert.Equal(30, Bank.Type_);
            Assert.Equal(2, Bank.SubType_);
            Assert.Equal("Kapital Bank", Bank.Name.Name_en);
            Assert.Equal(9, S.Collection_POIs.Get_DataByID(new Guid("a1b2c3d4-0000-4000-8000-000000000002")).Type_);
            Assert.Equal(20, S.Collection_POIs.Get_DataByID(new Guid("a1b2c3d4-0000-4000-8000-000000000003")).Type_);
            Assert.Null(S.Collection_POIs.Get_DataByID(Guid.Empty));
        }

        [Fact]
        public void WhatIsHereNamesThePOI()
        {
            // Exactly one POI is among the objects found at this point.
            Assert.Equal("Kapital Bank", WhatIsHere(49.8378, 40.3719).OfType<POI>().Single().Name.Name_en);
        }

        [Fact]
        public void WhatIsHereNamesTheBuilding()
        {
            // Inside house 3 the lookup gives its building and no POI. A point in a courtyard
            // gives no building.
            object[] Here = WhatIsHere(49.8348, 40.3705);
            Building B = Here.OfType<Building>().Single();
            Assert.Equal("3", B.AddressLocator.HouseNumber);
            Assert.Equal("Rashid Behbudov Street", B.AddressLocator.Street.Name_en);
            Assert.Empty(Here.OfType<POI>());
            Assert.Empty(WhatIsHere(49.83595, 40.37725).OfType<Building>());   // the courtyard of Neftchilar 9
        }

        [Fact]
        public void WhatIsHereNamesTheStreet()
        {
            // On Neftchilar Avenue exactly one Road_NS is found. About 0.0025° further north the
            // lookup finds nothing at all.
            object[] Here = WhatIsHere(49.8355, 40.36652);
            Assert.Equal("проспект Нефтяников", Assert.Single(Here.OfType<Road_NS>()).Name.Name_ru);
            Assert.Empty(WhatIsHere(49.8355, 40.3690));
        }
    }
}
