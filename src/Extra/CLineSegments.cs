using System.Drawing;

namespace Extra
{
   /// <summary>
   /// The span of a placed label, with the right end moved by 5 pixels to widen the gap for
   /// crossing tests.
   /// </summary>
   public class CLineSegments
    {
        private Point _start;
        private Point _end;
        
       public Point Start
        {
            get { return _start; }
        }

        public Point End
        {
            get { return _end; }
        }

        public CLineSegments(PointF start, PointF end)
        {
            if (start.X < end.X)
            {
                _end.Y =(int) end.Y - 5;
                _start.X = (int) start.X + 5;
                _start.Y = (int) start.Y;
                _end.X = (int) end.X;
            }
            else
            {
                _end.Y = (int)end.Y + 5;
                _start.X = (int)start.X - 5;
                _start.Y = (int)start.Y;
                _end.X = (int)end.X;
            }
        }
    }
}
