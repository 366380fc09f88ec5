/*
 * Produces a random alphanumeric code and, separately, draws a given string on a 120×40 bitmap
 * with noise lines, noise pixels and a border. Code characters come from a cryptographic generator
 * held in static fields, while the drawing noise uses System.Random. The caller passes the code to
 * getImage and owns the returned bitmap.
 */
using System;
using System.Text;
using System.Drawing;
using System.Security.Cryptography;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Extra
{
    public class CCaptcha
    {
        static Color _bgcolor = Color.Beige;

        private const int HEIGHT = 50;
        private const int WIDTH = 150;



        /// <summary>
        /// Next locks on rand so that concurrent callers cannot overwrite the shared four-byte
        /// buffer between filling and reading it.
        /// </summary>
        static RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider();
        static byte[] randb = new byte[4];
        static FontFamily[] _fonts = new FontFamily[4]{
            new FontFamily ("Times New Roman"),
            new FontFamily ("Georgia"),
            new FontFamily ("Arial"),
            new FontFamily ("Comic Sans MS")
        };

        public CCaptcha()
        {

        }

        public static string getValue(int codeCount)
        {
            string allChar = "0,1,2,3,4,5,6,7,8,9,a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";
            string[] allCharArray = allChar.Split(',');
            string randomCode = "";
            int last = -1;

            for (int i = 0; i < codeCount; i++)
            {
                int t = Next(61);
                // If a character repeats its predecessor, recursion restarts the whole code, so no
                // two neighbouring characters are equal.
                if (last != -1 && last == t)
                    return getValue(codeCount);
                last = t;
                randomCode += allCharArray[t];

            }


            return randomCode;
        }

        public static Bitmap getImage(string value)
        {
            StringFormat format = StringFormat.GenericTypographic;
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            Bitmap bitmap = new Bitmap(120, 40);
            Graphics g = Graphics.FromImage(bitmap);
            Random rn = new Random();
            g.Clear(Color.AliceBlue);
            //Draw random lines to make it hard to predicate the characters
            //in the code.
            for (int i = 0; i < 25; i++)
            {
                int x1 = rn.Next(bitmap.Width);
                int x2 = rn.Next(bitmap.Width);
                int y1 = rn.Next(bitmap.Height);
                int y2 = rn.Next(bitmap.Height);
                using (Pen pen = new Pen(Color.Silver))
                    g.DrawLine(pen, x1, y1, x2, y2);
            }

            Font font = new Font("Times new roman", 14, FontStyle.Regular);
            LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                Color.Blue, Color.DarkRed, 1.2f, true);

            // The string is drawn at (60,20), the centre of the bitmap, and centred on both axes.
            g.DrawString(value, font, brush, (float)60, (float)20, format);
            font.Dispose();
            brush.Dispose();

            for (int i = 0; i < 100; i++)
            {
                int x = rn.Next(bitmap.Width);
                int y = rn.Next(bitmap.Height);
                // rn.Next() is never negative, so the alpha byte of each noise colour stays below
                // 128.
                bitmap.SetPixel(x, y, Color.FromArgb(rn.Next()));
            }

            //verification code with a silver border.
            using (Pen pen = new Pen(Color.Silver))
                g.DrawRectangle(pen, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            g.Dispose();

            return bitmap;
        }

        /// <summary>
        /// Returns a value from 0 to max inclusive. The remainder modulo max+1 lies in -max..max
        /// and is then made positive, so -125 with max 61 gives -1, then 1. Negating cannot
        /// overflow, even for Int32.MinValue.
        /// </summary>
        private static int Next(int max)
        {
            lock (rand)
            {
                rand.GetBytes(randb);
                int value = BitConverter.ToInt32(randb, 0);
                value %= max + 1;
                if (value < 0) value = -value;
                return value;
            }
        }
    }
}
