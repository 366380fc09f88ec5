/*
 * Draws a text label repeatedly along a polyline, bending it to the path by rotating runs of
 * letters. TextOnPathBitmap walks every segment with GetLinePoints into one list of pixel points,
 * so a list index stands for distance along the path. DrawText then steps through that list and
 * places a label after each gap of _distance points. Each label's span is checked against the
 * segment list given to the constructor and then added to it, so instances sharing that list avoid
 * crossing each other's labels. The font, fill brush and border pen must be set through the
 * properties before drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Support.config;
using System.Linq;
namespace Extra
{

public class CTextOnPath
{
    private string _textTop;
    private Font _textfont;
    private Graphics _g;
    private Bitmap _bitmap;
    private Pen _textBorder;
    private Brush _textFill;
    private int _maxWidthText = 0;
    /// <summary>
    /// Number of path points skipped before each label attempt; because ii first moves past a
    /// placed label, this is also the gap between consecutive labels.
    /// </summary>
    private int _distance = 120;
    private float _previousAngle = 0f; // keeped previous angle value 
    /// <summary>
    /// For the current label, each list has one entry per character: the local path angle in
    /// degrees (999 marks a space) and the point index where that character starts.
    /// </summary>
    private List<float> _angles;
    private List<int> _centralPoints;
    /// <summary>
    /// Advance in pixels for each character, filled by getStringWidth; a space counts as the font
    /// size minus 4.
    /// </summary>
    private List<float> _letterWidths;
    /// <summary>
    /// Largest angle change, in degrees, between neighbouring letters that still lets them be drawn
    /// as one rotated string.
    /// </summary>
    private float _breakingRate = 2.5f;
    /// <summary>
    /// Path pixels in order from the first vertex to the last; each shared vertex appears twice,
    /// because each segment includes both of its ends.
    /// </summary>
    private List<PointF> _points;
    private int _space;

    /// <summary>
    /// Spans of labels already placed; DrawText appends to this list.
    /// </summary>
    private List<CLineSegments> _segments;

    public int Distance
    {
        set { _distance = value; }
    }

    public Font TextFont
    {
        set { _textfont = value;
        _space = (int)value.Size;
        }
    }

    public Brush FillBrush
    {
        set { _textFill = value; }
    }

    public Pen BorderPen
    {
        set { _textBorder = value; }
    }
    
    /// <summary>
    /// Keeps the list by reference, so spans added here are visible to the caller and to other
    /// instances given the same list.
    /// </summary>
    public CTextOnPath(List<CLineSegments> ls)
    {
        _segments = ls;
    }

    /// <summary>
    /// Draws through g only; bmp is just kept in _bitmap. Any exception is caught and dropped, so a
    /// failure leaves whatever was already drawn.
    /// </summary>
    public void TextOnPathBitmap(Point[] rSegment, string text, Bitmap bmp,  Graphics g)
    {
        try
        {
            int[,] p = new int[rSegment.Length,2];
            _points = new List<PointF>();
            for (int i = 0; i < rSegment.Length; i++)
            {
                p[i, 0] = rSegment[i].X;
                p[i, 1] = rSegment[i].Y;
            }

            _g = g;
            _textTop = text;
            _bitmap = bmp;
            
            // Step width 0 keeps every pixel of each segment, so the index advances by one per
            // major-axis step. A path with fewer than two vertices gives an empty list, and
            // nothing is drawn.
            for (int i = 0; i < rSegment.Length - 1; i++)
            {
                    _points.AddRange(GetLinePoints(rSegment[i], rSegment[i + 1], 0));
            }

            if (_points.Count > 0)
                DrawText();
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Same as the overload above, but no bitmap is stored.
    /// </summary>
    public void TextOnPathBitmap(Point[] rSegment, string text, Graphics g)
    {
        try
        {
            int[,] p = new int[rSegment.Length, 2];
            _points = new List<PointF>();
            for (int i = 0; i < rSegment.Length; i++)
            {
                p[i, 0] = rSegment[i].X;
                p[i, 1] = rSegment[i].Y;
            }

            _g = g;
            _textTop = text;

            for (int i = 0; i < rSegment.Length - 1; i++)
            {
                _points.AddRange(GetLinePoints(rSegment[i], rSegment[i + 1], 0));
            }

            if (_points.Count > 0)
                DrawText();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Slides a window of _maxWidthText points along the path. The loop test runs before ii
    /// advances by _distance, so it leaves a margin of three font sizes past the label's end.
    /// </summary>
    private Bitmap DrawText()
    {

        int ii = 0;

        getStringWidth();

        while (ii + _maxWidthText + _distance + _textfont.Size*3 < _points.Count)
        {
            _angles = new List<float>();
            _centralPoints = new List<int>();
            _previousAngle = 0f;

            ii += _distance;

            // A span that crosses any earlier label is skipped whole, and the search resumes after
            // it.
            if (IsValidText(new Point((int)_points[ii].X, (int) _points[ii].Y),
                    new Point((int) _points[ii + _maxWidthText].X, (int) _points[ii + _maxWidthText].Y)))
            {
                _segments.Add(new CLineSegments(_points[ii], _points[ii + _maxWidthText]));
            }
            else
            {
                ii += _maxWidthText;
                continue;
            }
            
            PointF p0 = _points[ii];

            int jj;
            bool isForward;
            // Letters are laid from the left end of the span. When the path runs rightwards they
            // go forward from ii; otherwise they go from the far index back toward ii, so the text
            // does not read upside down.
            if (p0.X < _points[_maxWidthText + ii].X)
            {
                jj = ii;
                isForward = true;
            }
            else
            {
                jj = ii + _maxWidthText;
                isForward = false;
            }

            ii += _maxWidthText;
            
            for (int j = 0; j < _letterWidths.Count; j++)
            {
                // The local direction is taken from the points 20 steps on either side of the
                // letter's start.
                var p1 = _points[jj - 20];
                var p2 = _points[jj + 20];

                float a = GetAngle(p1, p2);

                // a1 folds the angle to 0..45 degrees from the nearest axis. For example, -30
                // gives 330 % 90 = 60, which folds to 30.
                double a1 = (a + 360) % 90;
                if (a1 > 45) a1 = 90 - a1;

                _centralPoints.Add(jj);

                if (isForward)
                {
                    // A diagonal pixel step covers more than one pixel, so the letter width is
                    // shrunk. At a1 = 0 the factor is cos 20° ≈ 0.94, so a width of 10 advances 9
                    // points; at a1 = 45 it is cos 50° ≈ 0.64, so the advance is 6.
                    jj += (int)Math.Round((double)_letterWidths[j] * Math.Cos(((a1 + 20) - a1 / 3) * Math.PI / 180));
                }
                else
                {
                    jj -= (int)Math.Round((double)_letterWidths[j] * Math.Cos(((a1 + 20) - a1 / 3) * Math.PI / 180));
                }

                // 999 is far from any real angle (-270..90), so a space always breaks a run.
                if (_textTop[j] != ' ')
                    _angles.Add(a);
                else
                    _angles.Add(999f);
                
                
            }

            // Consecutive letters whose angles differ by less than _breakingRate form one run,
            // drawn at their mean angle. A break draws the run that ends before j. After a space k
            // is reset to 0, so the next break draws an empty string, which DrawRotatedText
            // ignores.
            if (_angles.Count > 0)
            {
                _previousAngle = _angles[0];
                int k = 1;
                // A single letter never enters the loop below, so it is drawn here.
                if (_angles.Count == 1)
                    DrawRotatedText(_textTop, 1, isForward);
                for (int j = 1; j < _angles.Count; j++)
                {
                    if (Math.Abs(_previousAngle - _angles[j]) < _breakingRate)
                    {
                        k++;
                    }
                    else if (_angles[j] == 999f || (Math.Abs(_previousAngle - _angles[j]) >= _breakingRate))
                    {
                        DrawRotatedText(_textTop.Substring(j - k, k), j, isForward);
                        if (_angles[j] == 999f)
                            k = 0;
                        else k = 1;
                    }
                    // On the last letter the open run ending at j is drawn, passing j + 1 as its
                    // end.
                    if (j == _centralPoints.Count - 1)
                    {
                        DrawRotatedText(_textTop.Substring(j - k+1, k), j+1, isForward);
                    }
                    _previousAngle = _angles[j];
                }
            }
        }
        return _bitmap;
    }

    /// <summary>
    /// True when segment p1–p2 crosses none of the placed label spans; an empty list accepts any
    /// span.
    /// </summary>
    private bool IsValidText(Point p1, Point p2)
    {
        foreach (var segment in _segments)
        {
            if (IsThereIntersection(p1, p2, segment.End, segment.Start))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// t is the parameter along pt1→pt2 and s the parameter along pt01→pt02, both divided by the
    /// cross product A1. Parallel or collinear segments (A1 = 0) count as not crossing; touching
    /// ends (t or s exactly 0 or 1) count as crossing.
    /// </summary>
    private bool IsThereIntersection(Point pt1, Point pt2, Point pt01, Point pt02)
    {

        double A1 = ((pt02.Y - pt01.Y) * (pt2.X - pt1.X) - (pt02.X - pt01.X) * (pt2.Y - pt1.Y));
        double Ad = ((pt02.X - pt01.X) * (pt1.Y - pt01.Y) - (pt02.Y - pt01.Y) * (pt1.X - pt01.X));
        double Bd = ((pt2.X - pt1.X) * (pt1.Y - pt01.Y) - (pt2.Y - pt1.Y) * (pt1.X - pt01.X));

        if (A1 == 0) return false;

        double t = Ad / A1;
        double s = Bd / A1;

        if ((t >= 0.0) && (t <= 1.0) && (s >= 0.0) && (s <= 1.0)) return true;

        return false;
    }
    
    /// <summary>
    /// Measures each character as the growth of the prefix's right edge. If the first right edge is
    /// 14.4, the first width is round(14.4 − 6) = 8, and the next width is measured from 14. A
    /// space is not measured and takes the font size minus 4, e.g. 8 for a 12-point font.
    /// _maxWidthText is the rounded right edge of the whole text. _g and _textTop must be set
    /// before this runs.
    /// </summary>
    private void getStringWidth()
    {
        _letterWidths = new List<float>();

        float _posFix = 6;

        StringFormat _stringFormat = new StringFormat();
        _stringFormat.Alignment = StringAlignment.Near;
        _stringFormat.LineAlignment = StringAlignment.Center;

        RectangleF layoutRect = new RectangleF(0, 0, 500, 30);


        for (int i = 0; i < _textTop.Length; i++)
        {
           
           if (_textTop[i] != ' ')
           {
               string _textToTest = _textTop.Substring(0, i + 1);

               CharacterRange[] _charRanges = {new CharacterRange(0, _textToTest.Length)};

               _stringFormat.SetMeasurableCharacterRanges(_charRanges);

               Region[] _stringRegions = _g.MeasureCharacterRanges(_textToTest,
                                                    _textfont, layoutRect, _stringFormat);
               _letterWidths.Add((float)Math.Round((double)(_stringRegions[0].GetBounds(_g).Right - _posFix)));
               _posFix = (float) Math.Round((double) (_stringRegions[0].GetBounds(_g).Right));
               _stringRegions[0].Dispose();
           }
           else
           {
               _posFix += (int)_textfont.Size-4;
               _letterWidths.Add((float)(int)_textfont.Size-4);
           }
        }

        CharacterRange[] _charRanges1 = { new CharacterRange(0, _textTop.Length) };

        _stringFormat.SetMeasurableCharacterRanges(_charRanges1);

        Region[] _stringRegions1 = _g.MeasureCharacterRanges(_textTop,
                                             _textfont, layoutRect, _stringFormat);
        _maxWidthText = (int)Math.Round((double) _stringRegions1[0].GetBounds(_g).Right);
        _stringRegions1[0].Dispose();
        _stringFormat.Dispose();
    }
    
    /// <summary>
    /// Direction from p1 to p2 in degrees, with positive angles turning downward since y grows
    /// downward. Rightward or vertical directions give -90..90 and leftward ones give -270..-90;
    /// for example, (0,0)→(-10,0) gives -180. Equal points give 0.
    /// </summary>
    private float GetAngle(PointF p1, PointF p2)
    {
        var x = p2.X - p1.X;
        var y = p2.Y - p1.Y;

        var len = (float)Math.Sqrt(Math.Pow(p2.X - p1.X, 2) +
                                   Math.Pow(p2.Y - p1.Y, 2));
        
        if (len == 0) 
            return 0;

        if (p1.X > p2.X)
            return (float)(Math.Asin((p1.Y - p2.Y)/len) * 180 / Math.PI - 180);
        else
            return (float)(Math.Asin((p2.Y - p1.Y) / len) * 180 / Math.PI);
    }

    /// <summary>
    /// position is one past the index of the run's last letter. The run is drawn at the mean of its
    /// letters' angles, anchored at its first letter's start point one pixel lower. The path is
    /// rotated about that anchor, with an extra 180 degrees for backward runs, then outlined with
    /// the border pen and filled.
    /// </summary>
    private void DrawRotatedText(string text, int position, bool isForward)
    {
        if (text != "")
        {
            using (GraphicsPath textPath = new GraphicsPath())
            using (StringFormat _stringFormat = new StringFormat())
            {
                _stringFormat.Alignment = StringAlignment.Near;
                _stringFormat.LineAlignment = StringAlignment.Center;

                var length = text.Length;

                float a = 0;
                int i;
                for (i = 0; i < length; i++)
                {
                    a += _angles[position - length + i];    
                }
                a /= length;
            
                var p = _points[_centralPoints[position - length]];
            
                PointF pp;
                pp = new PointF(p.X, p.Y);

                textPath.AddString(text, _textfont.FontFamily,
                                   ((int) _textfont.Style),
                                   _textfont.Size, new Point ( (int) pp.X, (int) pp.Y+1),
                                   _stringFormat);
            
                Matrix m = new Matrix();
                m.RotateAt(isForward ? a : a + 180, pp);

                textPath.Transform(m);
                m.Dispose();
            
                _g.DrawPath(_textBorder, textPath);
                _g.FillPath(_textFill, textPath);
            }
        }
    }
    
    /// <summary>
    /// Bresenham-style walk from p1 to p2 that steps along whichever axis changes more, using an
    /// integer error term d. stepWitdth = 0 keeps every point, both ends included, so (0,0)→(10,3)
    /// gives 11 points. With n &gt; 0, the first n points are passed over and then every (n+1)th
    /// point is kept. The stop test compares rounded coordinates on the major axis.
    /// </summary>
    public List<PointF> GetLinePoints(PointF p1, PointF p2, int stepWitdth)
    {
        List<PointF> arraylist = new List<PointF>();
        PointF p=new PointF();
        
        int xd = 0, yd = 0;
        long d = 0;
        long ax, ay, sx, sy;
        int dx2, dy2, stepCount = 0;

        xd = (int)(p2.X - p1.X);
        yd = (int)(p2.Y - p1.Y);

        d = 0;

        if (xd < 0) { xd = -xd; sx = -1; }
        else sx = 1;
        if (yd < 0) { yd = -yd; sy = -1; }
        else sy = 1;

        if (xd > yd)
        {
            dx2 = xd + xd;
            dy2 = yd + yd;
            for (;;)
            {
                if (stepCount == stepWitdth)
                {
                    p.X = p1.X;
                    p.Y = p1.Y;
                    arraylist.Add(p);
                    stepCount = 0;
                }
                else
                {
                    stepCount++;
                }

                if (Convert.ToInt32(p1.X) == Convert.ToInt32(p2.X))
                {
                    break;
                }

                p1.X = p1.X + sx;
                d += dy2;
                // d grows by twice the minor delta on each step. Once it passes the major delta,
                // the minor coordinate moves by one and d drops by twice the major delta.
                if (d > xd) { p1.Y = p1.Y + sy; d -= dx2; }
            }
        }
        else
        {
            dx2 = xd + xd;
            dy2 = yd + yd;
            for (;;)
            {
                if (stepCount == stepWitdth)
                {
                    p.X = p1.X;
                    p.Y = p1.Y;
                    arraylist.Add(p);
                    stepCount = 0;
                }
                else
                {
                    stepCount++;
                }
                
                if (Convert.ToInt32(p1.Y) == Convert.ToInt32(p2.Y))
                {
                    break;
                }

                p1.Y = p1.Y + sy;
                d += dx2;
                if (d > yd) { p1.X = p1.X + sx; d -= dy2; }
            }
        }
        return arraylist;
    }
}

}
