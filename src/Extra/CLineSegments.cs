using System.Drawing;

namespace Extra
{
   /// <summary>
   /// The span of a placed label, with both ends moved 5 pixels inward along X to widen the gap
   /// for crossing tests.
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
                _end.X =(int) end.X - 5;
                _start.X = (int) start.X + 5;
                _start.Y = (int) start.Y;
                _end.Y = (int) end.Y;
            }
            else
            {
                _end.X = (int)end.X + 5;
                _start.X = (int)start.X - 5;
                _start.Y = (int)start.Y;
                _end.Y = (int)end.Y;
            }
        }
    }
}
