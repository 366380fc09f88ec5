using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Support.config;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// Map tiles (xyz.do) and map pictures (mapspic.do) of the sample map on the started site.
    /// </summary>
    public class MapImageTests
    {
        // The zoom-16 tile holding Rashid Behbudov and Uzeyir Hajibeyov streets of the sample map.
        const string Tile = "xyz.do?x=41840&y=24722&z=16";
        static readonly string SettingsFile = ssToolSettings.configurationPath + "map_clrs_def.xml";

        static Bitmap Decode(byte[] bytes)
        {
            return new Bitmap(new MemoryStream(bytes));
        }

        static void AssertTile(byte[] bytes, ImageFormat format)
        {
            using (var tile = Decode(bytes))
            {
                Assert.Equal(format, tile.RawFormat);
                Assert.Equal(new Size(256, 256), tile.Size);
                Assert.NotEqual(tile.GetPixel(0, 0), tile.GetPixel(140, 200));
            }
        }

        [Fact]
        public void TilesInEachLanguageIn2DAnd3D()
        {
            using (var visitor = new Site())
            {
                var tiles = new HashSet<string>();
                foreach (string language in new[] { "az", "ru", "en" })
                    foreach (string mode in new[] { "", "&mod=3d" })
                    {
                        var answer = visitor.Get(Tile + "&lng=" + language + mode);
                        Assert.Equal("image/jpeg", answer.Content.Headers.ContentType.MediaType);
                        byte[] bytes = answer.Content.ReadAsByteArrayAsync().Result;
                        AssertTile(bytes, ImageFormat.Jpeg);
                        tiles.Add(Convert.ToBase64String(bytes));
                    }
                Assert.Equal(6, tiles.Count);
            }
        }

        [Fact]
        public void ZoomAbove18GivesAnEmptyAnswer()
        {
            using (var visitor = new Site())
                Assert.Empty(visitor.Bytes("xyz.do?x=0&y=0&z=19"));
        }

        /// <summary> The builders read the output format again on the configuration timer (every 10 s). </summary>
        static byte[] TileOnceTheSettingsSay(Site visitor, string settings, string mediaType)
        {
            // This process's own configuration timer reads the file too, so a write may meet a sharing violation.
            for (int i = 0; ; i++)
                try { File.WriteAllText(SettingsFile, settings); break; }
                catch (IOException) when (i < 50) { Thread.Sleep(100); }
            for (int i = 0; i < 60; i++)
            {
                var answer = visitor.Get(Tile + "&lng=en");
                if (answer.Content.Headers.ContentType.MediaType == mediaType)
                    return answer.Content.ReadAsByteArrayAsync().Result;
                Thread.Sleep(500);
            }
            throw new TimeoutException("tiles are not " + mediaType);
        }

        [Fact]
        public void TilesArePngOrGifWhenTheSettingsSaySo()
        {
            string settings = File.ReadAllText(SettingsFile);
            using (var visitor = new Site())
                try
                {
                    byte[] png = TileOnceTheSettingsSay(visitor, settings.Replace("<output_png><actual>NO", "<output_png><actual>YES"), "image/png");
                    AssertTile(png, ImageFormat.Png);
                    // Every one of the 100 builders serves this tile again: each must send only the new picture.
                    for (int i = 0; i < 100; i++)
                        Assert.Equal(png, visitor.Bytes(Tile + "&lng=en"));
                    AssertTile(TileOnceTheSettingsSay(visitor, settings.Replace("<output_gif><actual>NO", "<output_gif><actual>YES"), "image/gif"), ImageFormat.Gif);
                }
                finally
                {
                    TileOnceTheSettingsSay(visitor, settings, "image/jpeg");
                }
        }

        /// <summary> Builds a tile builder from a copy of the configuration folder whose settings have no railways; the site's settings file stays as it is for its readers. </summary>
        [Fact]
        public void TileBuilderStartsWithoutRailwaySettings()
        {
            string folder = ssToolSettings.configurationPath;
            string copy = Path.Combine(Path.GetTempPath(), "bwp_map_config_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(folder))
                File.Copy(file, copy + Path.GetFileName(file));
            File.WriteAllText(copy + "map_clrs_def.xml", Regex.Replace(File.ReadAllText(SettingsFile), "<railways>.*</railways>", ""));
            ssToolSettings.configurationPath = copy;
            try
            {
                new RequestHandling.MapBuilderXYZ();
            }
            finally
            {
                ssToolSettings.configurationPath = folder;
                Directory.Delete(copy, true);
            }
        }

        [Fact]
        public void StatusAndPicturesOfTheAskedSize()
        {
            using (var visitor = new Site())
            {
                Assert.Equal("Up !!!", visitor.Text("mapspic.do?cm=status"));
                string atJunction = "mapspic.do?cm=getpic&cx=49.837&cy=40.3695&cz=17&w=500&h=400&lng=en";
                using (var marked = Decode(visitor.Bytes(atJunction)))
                using (var unmarked = Decode(visitor.Bytes(atJunction + "&pois=11111111111")))
                {
                    Assert.Equal(ImageFormat.Png, marked.RawFormat);
                    Assert.Equal(new Size(500, 400), marked.Size);
                    // The centre marker stands on the centre only when pois is absent.
                    Assert.NotEqual(marked.GetPixel(249, 185), unmarked.GetPixel(249, 185));
                }
                // Centred on Shirvan Restaurant: its icon lies at the centre.
                using (var icon = new Bitmap(File.OpenRead(ssToolSettings.poiIconsPath + "poi_mgis_0000257.png")))
                using (var picture = Decode(visitor.Bytes("mapspic.do?cm=getpic&got=POI&goid=5&w=300&h=200&pois=11111111111")))
                {
                    Assert.Equal(new Size(300, 200), picture.Size);
                    Assert.Equal(icon.GetPixel(4, 8), picture.GetPixel(146, 100));
                }
                // The BAKU label of the sample map is drawn at zoom 10 too, in the labels' colour (#5a5a5a).
                using (var picture = Decode(visitor.Bytes("mapspic.do?cm=getpic&cx=49.837&cy=40.42&cz=10&w=300&h=200&lng=en&pois=00000000000")))
                {
                    int labelled = 0;
                    for (int x = 150; x < 300; x++)
                        for (int y = 90; y < 140; y++)
                            if (picture.GetPixel(x, y) == Color.FromArgb(0x5a, 0x5a, 0x5a)) labelled++;
                    Assert.True(labelled > 100, labelled.ToString());
                }
            }
        }

        [Fact]
        public void RoutePictureOfThePlannedRoute()
        {
            using (var visitor = new Site())
            {
                // From Nizami/Hajibeyov to Neftchilar/Hajibeyov (metres); the fastest way goes round by Bulbul Avenue.
                visitor.Text("graphicalengine.do?cm=ssf&cx=5547829&cy=4920222");
                visitor.Text("graphicalengine.do?cm=sff&cx=5547829&cy=4919345");
                visitor.Text("graphicalengine.do?cm=calcroute&t=f");
                using (var picture = Decode(visitor.Bytes("mapspic.do?cm=rprpic&lng=en")))
                {
                    Assert.Equal(new Size(800, 500), picture.Size);
                    // The route is centred: its Bulbul Avenue leg passes 70 pixels right of the centre.
                    Color onRoute = picture.GetPixel(470, 200), beside = picture.GetPixel(490, 200);
                    Assert.True(onRoute.R - onRoute.G > 80, onRoute.ToString());
                    Assert.True(beside.R - beside.G < 20, beside.ToString());
                }
            }
        }
    }
}
