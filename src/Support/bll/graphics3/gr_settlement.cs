/*
 * Holds a named location with integer X and Y coordinates.
 */
namespace Support.bll.graphics3 {
#region Using

using System;

#endregion

    public struct gr_settlement {
        public int X;
        public int Y;
        public String Name;
    }
}
