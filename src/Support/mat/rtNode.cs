/*
 * Node holding X and Y values, arrays of rtNode references and weights, and two integer
 * references.
 */
namespace Support.mat
{
    public sealed class rtNode
    {
        public rtNode[] NNodes;
        public double[] NWeights;
        public double X;
        public double Y;
        public int RefTable;
        public int RefOID;
    }
}
