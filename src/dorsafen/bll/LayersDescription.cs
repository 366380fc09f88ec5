/*
 * Turns a string of '0' and '1' flags into numeric type ranges, one block of 256 per position.
 * IsPOION then tests whether a type code falls in any block that is switched on.
 */
using System;
using System.Data.SqlTypes;

namespace dorsafen.bll
{
    public class LayersDescription
    {
        public int[] DiaFrom;
        public int[] DiaTo;
        public bool AllLayersOff = true;

        public LayersDescription()
        {
        }

        /// <summary>
        /// Null, empty or all-'0' input returns early, which leaves both arrays null and
        /// AllLayersOff true.
        /// </summary>
        public LayersDescription(string LayerStr)
        {	        
            AllLayersOff = true;

            if (String.IsNullOrEmpty(LayerStr))
                return;

            if (LayerStr.IndexOf('1') < 0)
                return;

            int len = LayerStr.Length;
            DiaFrom = new int[len];
            DiaTo = new int[len];

            for (int i = 0; i < len; i++)
                if (LayerStr[i] == '1')
                {
                    AllLayersOff = false;
                    // Example: "011" gives position 1 the range 512..767 and position 2 the range
                    // 768..1023, while position 0 is set to -1.
                    DiaFrom[i] = (i + 1) * 256;
                    DiaTo[i] = DiaFrom[i] + 255;
                }
                else
                {
                    DiaFrom[i] = -1;
                    DiaTo[i] = -1;
                }
        }

        /// <summary>
        /// Scans every slot in order and returns false when the arrays were never built.
        /// </summary>
        public bool IsPOION(int Type_)
        {
            if ((DiaFrom == null) || (DiaTo == null))
                return false;

            for (int i = 0; i < DiaFrom.Length; i++)
                if ((DiaFrom[i] <= Type_) && (Type_ <= DiaTo[i]))
                    return true;

            return false;
        }
    }
}
