/*
 * Tests the Azerbaijan transverse Mercator projection by projecting points and reversing them, and
 * checks that the captcha draws an image for a five-character code.
 */
using BRIVIVEL.Base.Figures;
using Extra;
using Projection;
using Xunit;

namespace bwp_map.Tests
{
    public class ProjectionAndCaptchaTests
    {
        [Fact]
        public void AzerbaijanTransverseMercatorRoundTrips()
        {
            var tm = new TransverseMercator(TMProjectionParameters.sAzerbaijanParameters());
            PointD onMeridian = tm.ProjectPoint(new PointD(47.5, 40.37));
            // A point on longitude 47.5 projects to easting 500000, so longitude 49.837 lands east
            // of it, between 690000 and 700000.
            Assert.Equal(500000, onMeridian.X, 3);

            PointD baku = tm.ProjectPoint(new PointD(49.837, 40.37));
            Assert.InRange(baku.X, 690000, 700000);
            // GlobilizePoint reverses ProjectPoint to within seven decimal places in degrees.
            PointD back = tm.GlobilizePoint(baku);
            Assert.Equal(49.837, back.X, 7);
            Assert.Equal(40.37, back.Y, 7);
        }

        [Fact]
        public void CaptchaDrawsTheCode()
        {
            string code = CCaptcha.getValue(5);
            Assert.Equal(5, code.Length);
            // The image is disposed after the size check; it measures 120 by 40 pixels.
            using (var image = CCaptcha.getImage(code))
            {
                Assert.Equal(120, image.Width);
                Assert.Equal(40, image.Height);
            }
        }
    }
}
