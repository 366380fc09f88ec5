/*
 * Holds a rectangle's minimum and maximum X and Y bounds as doubles.
 */
#region Using section

using System.Data.SqlClient;

#endregion

namespace BRIVIVEL.Base.Figures {
    public struct ExtentD {
        public double XMin;
        public double YMin;
        public double XMax;
        public double YMax;
    }
}
