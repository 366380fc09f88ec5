using System;
using System.Drawing;

namespace DGL.MCT.TMS
{
    /// <summary>
    /// A point of interest at Graphics (zoom-18 pixels). Type_ and SubType_ are its category
    /// (the client's icon id is (Type_ &lt;&lt; 8) + SubType_); DisplayRecords[zoom] says how it is
    /// drawn at each zoom 0..18 and is null where it is hidden. Default marks POIs shown whatever
    /// the visitor's layer switches.
    /// </summary>
    public class POI
    {
        public int ID_Index;
        public Guid ID_POI;
        public int Type_;
        public int SubType_;
        public string MCTType;
        public bool Default;
        public MultiLangName Name;
        public PointI32 Graphics;
        public POIDisplayRecord[] DisplayRecords;
    }

    /// <summary>
    /// How a POI is drawn at one zoom: the layer key (1..11) that switches it, an icon centred on
    /// the point (may be null) and, when LabelFont is set, a label at the point plus the shift,
    /// filled with TextColor and outlined BorderDSize wide in BorderColor.
    /// </summary>
    public class POIDisplayRecord
    {
        public byte Key;
        public Image Image;
        public Font LabelFont;
        public int LabelShiftX, LabelShiftY;
        public Color TextColor, BorderColor;
        public float BorderDSize;
    }

    /// <summary>
    /// POI categories the renderers name.
    /// </summary>
    public static class POIZoomLevels
    {
        public enum POITypes { Bank_atm = 30 }
        public enum POISubTypes { Bank_atm_bank = 2 }
    }
}
