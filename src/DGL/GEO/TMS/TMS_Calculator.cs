using System;

namespace DGL.GEO.TMS
{
    /// <summary>
    /// Spherical Mercator (EPSG:3857) between degrees, metres and pixels of 256-pixel tiles at a
    /// zoom. Pixels count from the top-left corner (180° W, 85.0511° N), X to the east and Y to
    /// the south, so the world is 256·2^zoom pixels wide. Pixel results are the pixel holding the
    /// point (rounded down); metre results are the pixel's top-left corner.
    /// </summary>
    public static class TMS_Calculator
    {
        /// <summary> Earth radius of the projection, metres </summary>
        const double R = 6378137.0;
        /// <summary> half the world's width, metres </summary>
        const double O = Math.PI * R;

        /// <summary> metres per pixel at the zoom: 156543.03 m at zoom 0, 0.597 m at zoom 18 </summary>
        static double Resolution(int Zoom)
        {
            return 2 * O / (256.0 * (1L << Zoom));
        }

        /// <summary> the pixel holding a coordinate; the millionth absorbs the rounding error of a
        /// pixel corner computed by Pixel_To_Meter, so it maps back to the same pixel </summary>
        static int Pixel(double V)
        {
            return (int)Math.Floor(V + 1e-6);
        }

        public static void Project_Spherical_Mercator_Degree_To_Pixel(ref double Lon, ref double Lat, ref int X, ref int Y, int Zoom)
        {
            double W = 256.0 * (1L << Zoom);
            double sin = Math.Sin(Lat * Math.PI / 180.0);
            X = Pixel((Lon + 180.0) / 360.0 * W);
            Y = Pixel((0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * W);
        }

        public static void Project_Spherical_Mercator_Meter_To_Pixel(ref double MX, ref double MY, ref int X, ref int Y, int Zoom)
        {
            double res = Resolution(Zoom);
            X = Pixel((MX + O) / res);
            Y = Pixel((O - MY) / res);
        }

        public static void Project_Spherical_Mercator_Pixel_To_Meter(ref int X, ref int Y, ref double MX, ref double MY, int Zoom)
        {
            double res = Resolution(Zoom);
            MX = X * res - O;
            MY = O - Y * res;
        }
    }
}
