// Stand-in for outside code that cannot be had here: WPF's BitmapPalettes.WebPalette (PresentationCore,
// absent on Mono), reduced to what MapBuilderXYZ reads: Colors.Count, Colors[i] and the colour's R, G, B.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        internal Color(int r, int g, int b) { R = (byte)r; G = (byte)g; B = (byte)b; }
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapPalette
    {
        public IList<Color> Colors { get; }
        internal BitmapPalette(IList<Color> colors) { Colors = new ReadOnlyCollection<Color>(colors); }
    }

    public static class BitmapPalettes
    {
        /// <summary>224 colours: the 216 web-safe ones (each channel 0, 51, ..., 255), then the 8 other VGA system colours.</summary>
        public static BitmapPalette WebPalette { get; } = MakeWebPalette();

        static BitmapPalette MakeWebPalette()
        {
            var c = new List<Color>(224);
            for (int r = 0; r < 6; r++) for (int g = 0; g < 6; g++) for (int b = 0; b < 6; b++) c.Add(new Color(r * 51, g * 51, b * 51));
            int[] vga = { 128, 0, 0, 0, 128, 0, 128, 128, 0, 0, 0, 128, 128, 0, 128, 0, 128, 128, 192, 192, 192, 128, 128, 128 };
            for (int i = 0; i < vga.Length; i += 3) c.Add(new Color(vga[i], vga[i + 1], vga[i + 2]));
            return new BitmapPalette(c);
        }
    }
}
