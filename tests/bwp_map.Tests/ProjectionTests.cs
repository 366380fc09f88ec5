/*
 * Tests TMS_Calculator's spherical Mercator conversions from degrees to pixels and between pixels
 * and metres, against known values.
 */
using DGL.GEO.TMS;
using Xunit;

namespace bwp_map.Tests
{
    public class ProjectionTests
    {
        [Fact]
        public void DegreesGiveTheKnownZoom18Pixel()
        {
            double lon = 49.8370, lat = 40.3700;
            int x = 0, y = 0;
            // At zoom 18, longitude 49.8370 and latitude 40.3700 give pixel (42844722, 25315733).
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref lon, ref lat, ref x, ref y, 18);
            Assert.Equal(42844722, x);
            Assert.Equal(25315733, y);
            // Zoom 10 is eight levels lower, so each coordinate is the zoom-18 value shifted right
            // by 8; for example, 42844722 >> 8 = 167362.
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref lon, ref lat, ref x, ref y, 10);
            Assert.Equal(42844722 >> 8, x);
            Assert.Equal(25315733 >> 8, y);
        }

        [Fact]
        public void PixelAndMetresRoundTrip()
        {
            int x = 42844722, y = 25315733, x2 = 0, y2 = 0;
            double mx = 0, my = 0;
            // Pixel to metres gives (5547829.371, 4919856.785), and converting back must land on
            // the same pixel.
            TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref x, ref y, ref mx, ref my, 18);
            Assert.Equal(5547829.371, mx, 3);
            Assert.Equal(4919856.785, my, 3);
            TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref mx, ref my, ref x2, ref y2, 18);
            Assert.Equal(x, x2);
            Assert.Equal(y, y2);
            // the metres of the point itself (EPSG:3857 of 49.8370E 40.3700N) fall in the same pixel
            double px = 5547829.4627, py = 4919856.2496;
            TMS_Calculator.Project_Spherical_Mercator_Meter_To_Pixel(ref px, ref py, ref x2, ref y2, 18);
            Assert.Equal(x, x2);
            Assert.Equal(y, y2);
        }
    }
}
