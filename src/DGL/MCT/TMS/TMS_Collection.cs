using System;
using System.Collections.Generic;

namespace DGL.MCT.TMS
{
    /// <summary>
    /// The objects of one map layer. BuildIndexes sorts them by their bottom edge, north to south
    /// (the order 3D buildings must be painted in), and cuts them into blocks, each with the box
    /// around its objects; Get_DataByXY opens only the blocks whose box meets the window. Objects
    /// added after BuildIndexes are found only after the next BuildIndexes.
    /// </summary>
    public abstract class TMS_Collection<T> where T : class
    {
        class Block
        {
            public int XMin, XMax, YMin, YMax;
            public T[] Items;
        }

        protected List<T> Items = new List<T>();
        Block[] Index = new Block[0];
        int BlockSize = 64;

        /// <summary> the box of an object in zoom-18 pixels </summary>
        protected abstract void GetBox(T O, out int XMin, out int XMax, out int YMin, out int YMax);

        /// <summary> whether an object is drawn at a zoom; all are unless a layer says otherwise </summary>
        protected virtual bool IsShown(T O, int Zoom)
        {
            return true;
        }

        public void Add(T O)
        {
            Items.Add(O);
        }

        /// <summary> indexes the objects in blocks of BlockSize (at least 1) </summary>
        public virtual void BuildIndexes(int BlockSize)
        {
            this.BlockSize = Math.Max(1, BlockSize);
            T[] Sorted = Items.ToArray();
            int[] Keys = new int[Sorted.Length];
            int x0, x1, y0, y1;
            for (int i = 0; i < Sorted.Length; i++)
            {
                GetBox(Sorted[i], out x0, out x1, out y0, out y1);
                Keys[i] = y1;
            }
            Array.Sort(Keys, Sorted);

            Block[] NewIndex = new Block[(Sorted.Length + this.BlockSize - 1) / this.BlockSize];
            for (int b = 0; b < NewIndex.Length; b++)
            {
                Block B = new Block { XMin = int.MaxValue, XMax = int.MinValue, YMin = int.MaxValue, YMax = int.MinValue };
                B.Items = new T[Math.Min(this.BlockSize, Sorted.Length - b * this.BlockSize)];
                Array.Copy(Sorted, b * this.BlockSize, B.Items, 0, B.Items.Length);
                foreach (T O in B.Items)
                {
                    GetBox(O, out x0, out x1, out y0, out y1);
                    B.XMin = Math.Min(B.XMin, x0); B.XMax = Math.Max(B.XMax, x1);
                    B.YMin = Math.Min(B.YMin, y0); B.YMax = Math.Max(B.YMax, y1);
                }
                NewIndex[b] = B;
            }
            // One reference swap, so requests running meanwhile see the old or the new index.
            Index = NewIndex;
        }

        /// <summary> indexes again with the last block size </summary>
        public void BuildIndexes()
        {
            BuildIndexes(BlockSize);
        }

        /// <summary>
        /// The objects whose box meets the window XMin..XMax, YMin (north)..YMax (south), given in
        /// pixels at Zoom, in blocks north to south. No block is empty and no object is returned
        /// twice.
        /// </summary>
        public T[][] Get_DataByXY(int XMin, int XMax, int YMin, int YMax, int Zoom)
        {
            return Get_DataByXY(XMin, XMax, YMin, YMax, Zoom, Zoom);
        }

        /// <summary> the same, keeping only objects shown at DisplayZoom </summary>
        public T[][] Get_DataByXY(int XMin, int XMax, int YMin, int YMax, int Zoom, int DisplayZoom)
        {
            if (Zoom < 18)
            {
                int s = 18 - Zoom;
                XMin <<= s; XMax <<= s; YMin <<= s; YMax <<= s;
            }
            List<T[]> Result = new List<T[]>();
            List<T> Found = new List<T>();
            int x0, x1, y0, y1;
            foreach (Block B in Index)
            {
                if (B.XMin > XMax || B.XMax < XMin || B.YMin > YMax || B.YMax < YMin)
                    continue;
                foreach (T O in B.Items)
                {
                    GetBox(O, out x0, out x1, out y0, out y1);
                    if (x0 <= XMax && x1 >= XMin && y0 <= YMax && y1 >= YMin && IsShown(O, DisplayZoom))
                        Found.Add(O);
                }
                if (Found.Count > 0)
                {
                    Result.Add(Found.ToArray());
                    Found.Clear();
                }
            }
            return Result.ToArray();
        }
    }

    /// <summary> lines and areas, boxed by their own bounding box </summary>
    public class PolyLineCollection<T> : TMS_Collection<T> where T : PolyLineObject
    {
        protected override void GetBox(T O, out int XMin, out int XMax, out int YMin, out int YMax)
        {
            XMin = O.XMin; XMax = O.XMax; YMin = O.YMin; YMax = O.YMax;
        }
    }

    public class BuildingCollection : PolyLineCollection<Building>
    {
        public void AddBuildings(List<Building> Buildings)
        {
            Items.AddRange(Buildings);
        }
    }

    /// <summary>
    /// POIs, also reachable as the whole list (POIs) and by GUID; at a display zoom only those
    /// with a display record for that zoom are returned.
    /// </summary>
    public class POICollection : TMS_Collection<POI>
    {
        public POI[] POIs = new POI[0];
        Dictionary<Guid, POI> ByID = new Dictionary<Guid, POI>();

        protected override void GetBox(POI O, out int XMin, out int XMax, out int YMin, out int YMax)
        {
            XMin = XMax = O.Graphics.X;
            YMin = YMax = O.Graphics.Y;
        }

        protected override bool IsShown(POI O, int Zoom)
        {
            return Zoom >= 0 && Zoom < O.DisplayRecords.Length && O.DisplayRecords[Zoom] != null;
        }

        public override void BuildIndexes(int BlockSize)
        {
            base.BuildIndexes(BlockSize);
            Dictionary<Guid, POI> NewByID = new Dictionary<Guid, POI>();
            foreach (POI P in Items) NewByID[P.ID_POI] = P;
            ByID = NewByID;
            POIs = Items.ToArray();
        }

        /// <summary> the POI with this GUID, or null </summary>
        public POI Get_DataByID(Guid ID)
        {
            POI P;
            return ByID.TryGetValue(ID, out P) ? P : null;
        }
    }
}
