/*
 * Fetches the small handlers of the started site through one Site per test and checks their bytes
 * or text. Pictures are decoded with System.Drawing to check their format or size, and a bad or
 * unknown id must give an empty body. The captcha test depends on request order, since captcha.do
 * sends an image only after captcha.aspx has been loaded.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// The small handlers on the started site (captcha, object directory, widget, pictures, map menu).
    /// </summary>
    public class HandlerTests
    {
        /// <summary>
        /// GUIDs of the bank and metro POIs in 32-digit form without hyphens, which is the form
        /// widget.do's objs is given here.
        /// </summary>
        const string Bank = "a1b2c3d4000040008000000000000001", Metro = "a1b2c3d4000040008000000000000002";

        /// <summary>
        /// Decodes a response body into an image so its format and size can be checked.
        /// </summary>
        static Image Decode(byte[] bytes)
        {
            return Image.FromStream(new MemoryStream(bytes));
        }

        [Fact]
        public void CaptchaIsAJpegOfTheSessionText()
        {
            using (var visitor = new Site())
            {
                // Before captcha.aspx is loaded, the image handler sends nothing. After it, the
                // same request gives a JPEG.
                Assert.Empty(visitor.Bytes("captcha.do"));
                Assert.Contains("captcha.do", visitor.Text("captcha.aspx"));
                var answer = visitor.Get("captcha.do");
                Assert.Equal("image/jpeg", answer.Content.Headers.ContentType.MediaType);
                using (var image = Decode(answer.Content.ReadAsByteArrayAsync().Result))
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            }
        }

        [Fact]
        public void ObjectDirectoryLegendAndIcons()
        {
            using (var visitor = new Site())
            {
                Assert.Contains("oinfo.do?o=lgpoi", visitor.Text("oinfo.do"));
                string legend = visitor.Text("oinfo.do?o=lgpoi");
                Assert.Contains("<table>", legend);
                Assert.Contains("oinfo.do?o=imgpoi&id=257", legend);
                // Icon 257 comes back as JPEG. A non-numeric id and id 1 both give empty bodies.
                using (var icon = Decode(visitor.Bytes("oinfo.do?o=imgpoi&id=257")))
                    Assert.Equal(ImageFormat.Jpeg, icon.RawFormat);
                Assert.Empty(visitor.Bytes("oinfo.do?o=imgpoi&id=x"));
                Assert.Empty(visitor.Bytes("oinfo.do?o=imgpoi&id=1"));
            }
        }

        [Fact]
        public void WidgetPageFollowsTheLanguage()
        {
            using (var visitor = new Site())
            {
                Assert.Contains("lang=\"az\"", visitor.Text("widget.do?w=2&lng=az"));
                Assert.Contains("lang=\"ru\"", visitor.Text("widget.do?w=2&lng=ru"));
                Assert.Contains("lang=\"en\"", visitor.Text("widget.do?w=2&lng=en"));
            }
        }

        [Fact]
        public void WidgetListsPoisWithMetrePositionsAndTheirBox()
        {
            using (var visitor = new Site())
            {
                // Items in objs are joined with '*'. The item short is dropped, and both GUIDs
                // come back in hyphenated form.
                string answer = visitor.Text("widget.do?cm=guiddtls&objs=" + Bank + "*short*" + Metro);
                Assert.StartsWith("{success:true,pois:[{id:", answer);
                Assert.Contains("guid:'a1b2c3d4-0000-4000-8000-000000000001'", answer);
                Assert.Contains("guid:'a1b2c3d4-0000-4000-8000-000000000002'", answer);
                Assert.DoesNotContain("short", answer);
                // Positions are seven-digit metres, like those of graphicalengine.do, and the box
                // that closes the answer bounds them.
                Assert.Matches(@"x:55\d{5},y:49\d{5}", answer);
                Assert.Matches(@"xmin:55\d{5},xmax:55\d{5},ymin:49\d{5},ymax:49\d{5}}$", answer);
            }
        }

        [Fact]
        public void PoiThumbnailComesFromTheDatabase()
        {
            using (var visitor = new Site())
            {
                using (var thumbnail = Decode(visitor.Bytes("pictures.do?poiid=a1b2c3d4-0000-4000-8000-000000000001")))
                    Assert.True(thumbnail.Width > 0);
                // A GUID that differs only in its last digit gives an empty body.
                Assert.Empty(visitor.Bytes("pictures.do?poiid=a1b2c3d4-0000-4000-8000-00000000000f"));
            }
        }

        [Fact]
        public void MapMenuOrdersRoutesByNumberInTheLanguage()
        {
            using (var visitor = new Site())
            {
                // Routes are ordered by number, so 12a comes after 5, whereas plain string order
                // would put it first. The store keeps them as 5, 12а, 3, 21. The ru list writes
                // 12а with the Cyrillic letter.
                Assert.Equal("['3','5','12a','21']", visitor.Text("mapmenu.do?lng=az"));
                Assert.Equal("['3','5','12а','21']", visitor.Text("mapmenu.do?lng=ru"));
                Assert.Equal("['3','5','12a','21']", visitor.Text("mapmenu.do?lng=en"));
            }
        }
    }
}
