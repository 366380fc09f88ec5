/*
 * Drives one visitor's requests to graphicalengine.do and checks the text each one answers, with
 * positions given as cx/cy metre pairs from the constants. Within a test the requests build on
 * each other: flags set by earlier cm requests show up in getgmarkers and feed calcroute, and sdf,
 * sdfa or frstload clear them, so the order of calls in each test matters. Each test opens its own
 * Site. The POI test rewrites the shared display_poi.xml only inside a try whose finally puts the
 * old text back.
 */
using System.IO;
using Support.config;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// The map page's script requests to graphicalengine.do on the started site: route flags (J7),
    /// route planning and directions (J8), map state, POIs and transfers to the map page (J9).
    /// Positions are metres (spherical Mercator) of places in the sample map baku_centre.xml.
    /// </summary>
    public class GraphicalEngineTests
    {
        /// <summary>
        /// The crossings share x 5547829 on Hajibeyov Street, with y 4920222 at Nizami and 4919345
        /// at Neftchilar. HajibeyovStreet lies between them at y 4919564.
        /// </summary>
        const string Bank = "cx=5547919&cy=4920134", Metro = "cx=5548108&cy=4919389", House20OfHajibeyov = "cx=5547907&cy=4919637",
            NizamiStreet = "cx=5547662&cy=4920222", NizamiAtHajibeyov = "cx=5547829&cy=4920222", NeftchilarAtHajibeyov = "cx=5547829&cy=4919345",
            HajibeyovStreet = "cx=5547829&cy=4919564", TaghiyevStreet = "cx=5547996&cy=4919783";
        static readonly string DisplaySettings = ssToolSettings.configurationPath + "display_poi.xml";

        /// <summary>
        /// Returns the body of a graphicalengine.do request as text.
        /// </summary>
        static string Engine(Site visitor, string query)
        {
            return visitor.Text("graphicalengine.do?" + query);
        }

        /// <summary>
        /// For requests answered by a redirect to the map page, this reads the target from the
        /// Location header instead of a body.
        /// </summary>
        static string Location(Site visitor, string query)
        {
            return visitor.Get("graphicalengine.do?" + query).Headers.Location.ToString();
        }

        [Fact]
        public void FlagsChangeTheMarkersAndAnswerWhatIsThere()
        {
            using (var visitor = new Site())
            {
                // The answer names what lies at the point in the lng asked for: Russian for the
                // bank, Azerbaijani for the house.
                Assert.Equal("Капитал Банк", Engine(visitor, "cm=ssf&lng=ru&" + Bank));
                Assert.Equal("Üzeyir Hacıbəyov küçəsi, 20", Engine(visitor, "cm=sff&lng=az&" + House20OfHajibeyov));
                Assert.Equal("Nizami Street", Engine(visitor, "cm=sif&lng=en&" + NizamiStreet));
                // A second sif point, 8 m east and 8 m north of the first and sent with no lng,
                // answers "dlt" instead of a street name.
                Assert.Equal("dlt", Engine(visitor, "cm=sif&cx=5547670&cy=4920230"));
                Assert.Equal("Sahil", Engine(visitor, "cm=eif&in=0&" + Metro));
                // Only the ssf, sff and eif points are listed, as start, finish and the one
                // intermediate flag. Neither sif point appears.
                Assert.Equal("{'startFlagSet':true,'startFlagX':5547919,'startFlagY':4920134,'finishFlagSet':true,'finishFlagX':5547907,'finishFlagY':4919637,'imedFlags':[{'X':5548108,'Y':4919389}]}",
                    Engine(visitor, "cm=getgmarkers"));
                // Removing at Metro drops the intermediate flag and removing at Bank drops the
                // start flag, which leaves only the finish.
                Engine(visitor, "cm=sdf&" + Metro);
                Engine(visitor, "cm=sdf&" + Bank);
                Assert.Equal("{'startFlagSet':false,'finishFlagSet':true,'finishFlagX':5547907,'finishFlagY':4919637,'imedFlags':[]}", Engine(visitor, "cm=getgmarkers"));
                // sdfa takes no position and clears the remaining flag.
                Engine(visitor, "cm=sdfa");
                Assert.Equal("{'startFlagSet':false,'finishFlagSet':false,'imedFlags':[]}", Engine(visitor, "cm=getgmarkers"));
            }
        }

        [Fact]
        public void RouteIsPlannedDrawnAndDescribedInTheLanguage()
        {
            using (var visitor = new Site())
            {
                // On a fresh visitor with no flags set, calcroute gives no directions. After sdfa
                // the route script holds no points and the HTML directions are empty.
                Engine(visitor, "cm=calcroute&t=f");
                Assert.Equal("", Engine(visitor, "cm=reproute&t=f"));
                Engine(visitor, "cm=sdfa");
                Engine(visitor, "cm=calcroute&t=f");
                Assert.DoesNotContain("PtsRoute[0]", Engine(visitor, "cm=getroute"));
                Assert.Equal("", Engine(visitor, "cm=reproutehtml"));

                // Start and finish are the two crossings on Hajibeyov Street, and the route
                // script's points [0] and [2] are exactly those crossings.
                Engine(visitor, "cm=ssf&" + NizamiAtHajibeyov);
                Engine(visitor, "cm=sff&" + NeftchilarAtHajibeyov);
                Engine(visitor, "cm=calcroute&t=s");
                string script = Engine(visitor, "cm=getroute");
                Assert.Contains("PtsRoute[0]=new OpenLayers.Geometry.Point(5547829, 4920222);", script);
                Assert.Contains("PtsRoute[2]=new OpenLayers.Geometry.Point(5547829, 4919345);", script);
                Assert.Contains("map_layer_mct_vector.addFeatures([curveFeature]);", script);
                // Each route type turns its own way off Nizami Street: t=s into Hajibeyov Street
                // and t=f into Bulbul Avenue. The text comes in the lng asked for.
                Assert.Contains("Turn: Nizami Street - Uzeyir Hajibeyov Street", Engine(visitor, "cm=reproute&t=s&lng=en"));
                Engine(visitor, "cm=calcroute&t=f");
                Assert.Contains("Dön: Nizami küçəsi - Bülbül prospekti", Engine(visitor, "cm=reproute&t=f&lng=az"));
                // The t=w route is planned and reported before reproutehtml. Its Russian
                // directions hold the turn text but not the sentence opening "При идеальных
                // условиях".
                Engine(visitor, "cm=calcroute&t=w");
                Engine(visitor, "cm=reproute&t=w");
                string directions = Engine(visitor, "cm=reproutehtml&lng=ru");
                Assert.Contains("Повернуть: улица Низами - улица Узеира Гаджибекова", directions);
                Assert.DoesNotContain("При идеальных условиях", directions);
            }
        }

        [Fact]
        public void NoEntryFlagTurnsTheRouteAwayFromItsRoad()
        {
            using (var visitor = new Site())
            {
                // These are the same crossings as in the route test. scf at Taghiyev Street and
                // ecf with in=0 on Hajibeyov Street between the crossings each answer the street's
                // name.
                Engine(visitor, "cm=ssf&" + NizamiAtHajibeyov);
                Engine(visitor, "cm=sff&" + NeftchilarAtHajibeyov);
                Assert.Equal("Taghiyev Street", Engine(visitor, "cm=scf&lng=en&" + TaghiyevStreet));
                Assert.Equal("Uzeyir Hajibeyov Street", Engine(visitor, "cm=ecf&in=0&" + HajibeyovStreet));
                Engine(visitor, "cm=calcroute&t=s");
                string directions = Engine(visitor, "cm=reproute&t=s");
                // With Hajibeyov Street flagged, the shortest route turns into Rashid Behbudov
                // Street, and the directions never name Hajibeyov.
                Assert.Contains("Turn: Nizami Street - Rashid Behbudov Street", directions);
                Assert.DoesNotContain("Hajibeyov", directions);
            }
        }

        [Fact]
        public void MapCentreIsStoredAndSentToTheMapPage()
        {
            using (var visitor = new Site())
            {
                // Before any redirect, the stored centre is lon 4987000, lat 4040000 and zoom 0.
                string centre = Engine(visitor, "cm=getmapcenter");
                Assert.Contains("var pCenter_lon = 4987000;", centre);
                Assert.Contains("var pCenter_lat = 4040000;", centre);
                Assert.Contains("var pCenter_z = 0;", centre);
                // The cx/cy/cz request redirects to the index page of the lng and stores the
                // centre. For example, 49.84 becomes lon 4984000 (degrees × 100000), and cz 15
                // becomes zoom 8.
                Assert.EndsWith("/index_ru.htm?llz=49.84,40.37,15", Location(visitor, "cx=49.84&cy=40.37&cz=15&lng=ru"));
                centre = Engine(visitor, "cm=getmapcenter");
                Assert.Contains("var pCenter_lon = 4984000;", centre);
                Assert.Contains("var pCenter_z = 8;", centre);
                // t=marker adds mrkr to the query and t=fb picks index_fb.htm. With cs=14 in place
                // of cz, the llz zoom is 12.
                Assert.EndsWith("/index_en.htm?mrkr&llz=49.83,40.36,17", Location(visitor, "cx=49.83&cy=40.36&cz=17&t=marker&lng=en"));
                Assert.EndsWith("/index_fb.htm?llz=49.83,40.36,12", Location(visitor, "cx=49.83&cy=40.36&cs=14&t=fb"));

                // frstload answers the layer string and clears the start flag that was set just
                // before it.
                Engine(visitor, "cm=ssf&" + Bank);
                Assert.Equal("layer_string = '00000000000';", Engine(visitor, "cm=frstload"));
                Assert.StartsWith("{'startFlagSet':false,", Engine(visitor, "cm=getgmarkers"));
            }
        }

        [Fact]
        public void PoisAndTransfersToTheMapPage()
        {
            using (var visitor = new Site())
            {
                // Icon 257 is listed with its png file name.
                Assert.Contains("{id:257,icon:'poi_mgis_0000257.png'}", Engine(visitor, "cm=getpoiicons"));
                // A subtype with no display record, or one opening with a comment, is left out of the icons.
                string settings = File.ReadAllText(DisplaySettings);
                try
                {
                    // The inserted poi_type goes first inside settings. The answer still opens
                    // with icon 257, so nothing of type 99 is placed ahead of it.
                    File.WriteAllText(DisplaySettings, settings.Replace("<settings>",
                        "<settings><poi_type value=\"99\" key=\"0\"><poi_subtype value=\"1\"/><poi_subtype value=\"2\"><!-- none --></poi_subtype></poi_type>"));
                    Assert.StartsWith("[{id:257,icon:'poi_mgis_0000257.png'}", Engine(visitor, "cm=getpoiicons"));
                }
                finally
                {
                    // Restores the file even when the assert fails, because the site reads this
                    // same file for later requests and tests.
                    File.WriteAllText(DisplaySettings, settings);
                }
                // Every layer is off, so of the seven sample POIs in the box only the default ones (bank, metro) come.
                Assert.Equal("[{id:1,x:5547918,y:4920133,type:7682},{id:2,x:5548107,y:4919389,type:2306}]",
                    Engine(visitor, "cm=getpois&l=5547400&b=4919200&r=5548300&t=4920300&z=17&val=0&id="));
                // A 50 m box around the bank keeps only id 1. Its x of 5547918 is one metre off
                // the Bank constant 5547919.
                Assert.Equal("[{id:1,x:5547918,y:4920133,type:7682}]", Engine(visitor, "cm=getpois&l=5547900&b=4920100&r=5547950&t=4920150&z=17&val=0&id="));
                // The bank's GUID, written without hyphens, gives the same position that getpois
                // gives for id 1.
                Assert.Equal("{success: true, x:5547918, y:4920133}", Engine(visitor, "cm=cntrbyguid&guid=a1b2c3d4000040008000000000000001"));

                // With a numeric mid, mmsum gives a page in the lng asked for; with a non-numeric
                // mid the answer is empty.
                Assert.Contains("lang=\"ru\"", Engine(visitor, "cm=mmsum&mid=7&lng=ru"));
                Assert.Equal("", Engine(visitor, "cm=mmsum&mid=x"));
                // got=poi with goid 1 gives a page whose lang follows lng.
                Assert.Contains("lang=\"en\"", Engine(visitor, "got=poi&goid=1&lng=en"));
                Assert.Contains("lang=\"az\"", Engine(visitor, "got=poi&goid=1&lng=az"));
            }
        }
    }
}
