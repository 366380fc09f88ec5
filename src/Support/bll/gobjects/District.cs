/*
 * Holds a named district as jagged point arrays with an integer bounding box, stored as given
 * without checks.
 */
using System.Drawing;

namespace Support.bll.gobjects
{
public struct District
{
    public string Name;
    public Point [][] points;
    public int XMin, XMax;
    public int YMin, YMax;

    public District(int XMin, int XMax, int YMin, int YMax, string Name, Point [][] points)
    {
        this.XMin = XMin;
        this.XMax = XMax;
        this.YMin = YMin;
        this.YMax = YMax;
        this.Name = Name;
        this.points = points;
    }

}
}
