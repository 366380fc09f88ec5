/*
 * Holds a position and type; DistanceQ truncates each delta to 1024-unit steps before squaring.
 */
using System;

namespace Support.bll.gobjects
{
public struct POI_s
{
    public int X;
    public int Y;
    public int Type;
    
    public POI_s(int X, int Y, int Type)
    {
        this.X = X;
        this.Y = Y;
        this.Type = Type;    
    }

    public double DistanceQ(int X, int Y)
    {
        double dx = (this.X-X)/1024;
        double dy = (this.Y-Y)/1024;
        
        return dx*dx+dy*dy;
    }


}
}
