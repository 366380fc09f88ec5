// Stand-in for outside code that cannot be had here: the ImageManipulation.PaletteQuantizer
// library the tile builder (MapBuilderXYZ) uses for GIF output. Only the members it calls exist.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ImageManipulation
{
    /// <summary>Maps every pixel of an image to the nearest colour (RGB distance) of a fixed palette.</summary>
    public class PaletteQuantizer
    {
        readonly Color[] palette;
        readonly Dictionary<int, byte> nearest = new Dictionary<int, byte>();

        /// <param name="palette">Boxed System.Drawing.Color values, 1 to 256 of them; index i of the result is palette[i].</param>
        public PaletteQuantizer(ArrayList palette)
        {
            if (palette == null || palette.Count < 1 || palette.Count > 256) throw new ArgumentException("1 to 256 colours are needed", "palette");
            this.palette = new Color[palette.Count];
            for (int i = 0; i < palette.Count; i++) this.palette[i] = (Color)palette[i];
        }

        /// <summary>Returns a new Format8bppIndexed bitmap of the source's size whose palette is the given colours.</summary>
        public Bitmap Quantize(Image source)
        {
            int w = source.Width, h = source.Height;
            Bitmap src = source as Bitmap ?? new Bitmap(source);
            Bitmap dst = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            // GDI+ gives an 8bpp bitmap 256 palette slots; slots past the list repeat its last colour and no pixel uses them.
            ColorPalette pal = dst.Palette;
            for (int i = 0; i < pal.Entries.Length; i++) pal.Entries[i] = palette[Math.Min(i, palette.Length - 1)];
            dst.Palette = pal;
            Rectangle r = new Rectangle(0, 0, w, h);
            BitmapData sd = src.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dd = dst.LockBits(r, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                int[] row = new int[w];
                byte[] idx = new byte[w];
                for (int y = 0; y < h; y++)
                {
                    Marshal.Copy(sd.Scan0 + y * sd.Stride, row, 0, w);
                    for (int x = 0; x < w; x++) idx[x] = Nearest(row[x] & 0xFFFFFF);
                    Marshal.Copy(idx, 0, dd.Scan0 + y * dd.Stride, w);
                }
            }
            finally
            {
                dst.UnlockBits(dd);
                src.UnlockBits(sd);
                if (!ReferenceEquals(src, source)) src.Dispose();
            }
            return dst;
        }

        byte Nearest(int rgb)
        {
            byte best;
            if (nearest.TryGetValue(rgb, out best)) return best;
            int r = (rgb >> 16) & 255, g = (rgb >> 8) & 255, b = rgb & 255, bestD = int.MaxValue;
            for (int i = 0; i < palette.Length; i++)
            {
                int dr = palette[i].R - r, dg = palette[i].G - g, db = palette[i].B - b, d = dr * dr + dg * dg + db * db;
                if (d < bestD) { bestD = d; best = (byte)i; if (d == 0) break; }
            }
            nearest[rgb] = best;
            return best;
        }
    }
}
