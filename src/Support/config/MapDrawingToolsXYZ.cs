/*
 * Holds the pens, brushes, font and image attributes used to draw map layers, with road pens
 * indexed by zoom and road level. UpdateFromFile builds the colour-key attributes and then fills
 * each style from XML through getProperty and getFont. Existing pens are changed in place, while
 * brushes and fonts are replaced. Road pens are filled only for zooms 15 to 18 and levels 1 to 7;
 * the other entries stay null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using System.Drawing.Drawing2D;
using Extra;


namespace Support.config
{
public class MapDrawingToolsXYZ
{
    public Color MapBkg = Color.FromArgb(223,223,223);


    /// <summary>
    /// Indexed [zoom][road level]; UpdateFromFile creates each row with 8 entries.
    /// </summary>
    public Pen[][] pRoadCover = new Pen[30][];
    public Pen[][] pRoadBorder = new Pen[30][];
    /// <summary>
    /// Whether the border pen for that zoom and level should be drawn.
    /// </summary>
    public bool[][] bRoadBorder = new bool[30][];

    /// <summary>
    /// Starts grey with width 2; the road_default settings change this same pen.
    /// </summary>
    public Pen pRoadBorderPenDraft = new Pen(Color.FromArgb(128, 128, 128), 2);
    /// <summary>
    /// The colour keys set in UpdateFromFile make these ranges transparent when images are drawn:
    /// pure white, light grey (224,224,224) up to white, and black up to (32,32,32).
    /// </summary>
    public ImageAttributes iattrWhite;
    public ImageAttributes iattrWhiteZone;
    public ImageAttributes iattrBlackZone;
    
    public Pen pRoadCoverDefault;
    public Brush bCityGreenBrush;
    public Brush bSeaWaterBrush;
    public Brush bTextLabelBrush;
    public Pen pRiverWaterPen;
    public Pen pStateBorderPen;
    public Pen pDistrictBorderPen;
    public Pen pRailwayPen1;
    public Pen pRailwayPen2;

    public Brush bBuildingRoofBrush;
    public Brush bBuildingLeftSideBrush;
    public Brush bBuildingRightSideBrush;
    public Pen bBuildingBorderPen;
    public Pen pTextBorder;
    public Brush bTextFill;
    public Font fTextStyle;
    /// <summary>
    /// Children without a property attribute, such as comments, are passed over. Every child
    /// whose property matches is applied in order, so a later color or size node overrides an
    /// earlier one. A "color" node may give hex or r, g, b with an optional a; a
    /// "size" node sets the width. A missing pen is created black with width 1 before the change.
    /// </summary>
    private void getProperty(ref Pen obj,XmlDocument xmldoc, string element,string property)
    {
        // Takes only the first element with this tag anywhere in the document and scans its direct
        // children.
        XmlNodeList nodeList = xmldoc.GetElementsByTagName(element)[0].ChildNodes;
        foreach (XmlNode node in nodeList)
        {
            if (node.Attributes?["property"]?.Value == property)
            {
                // A hex attribute wins over r, g, b on the same node; ColorTranslator.FromHtml
                // also accepts HTML colour names.
                if (node.Attributes["hex"] != null && node.Name == "color")
                {
                    if (obj == null)
                    {
                        obj = new Pen(ColorTranslator.FromHtml(node.Attributes["hex"].Value));
                    }
                    else
                    {
                        obj.Color = ColorTranslator.FromHtml(node.Attributes["hex"].Value);
                    }

                }
                else if (node.Attributes["r"] != null && node.Attributes["g"] != null && node.Attributes["b"] != null && node.Name == "color")
                {
                    if (node.Attributes["a"] != null)
                    {
                        if (obj == null)
                        {
                            // Components are parsed as Int16 and must lie in 0..255, or
                            // Color.FromArgb throws.
                            obj = new Pen(Color.FromArgb(Int16.Parse(node.Attributes["a"].Value), Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value)));
                        }
                        else
                        {
                            obj.Color = Color.FromArgb(Int16.Parse(node.Attributes["a"].Value), Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value));
                        }
                    }
                    else
                    {
                        if (obj == null)
                        {
                            obj = new Pen(Color.FromArgb(Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value)));
                        }
                        else
                        {
                            obj.Color = Color.FromArgb(Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value));
                        }
                    }

                }
                else if (node.Attributes["value"] != null && node.Name == "size")
                {
                    if (obj == null)
                    {
                        // Sizes are parsed with the invariant culture, so the decimal separator is
                        // always '.'.
                        obj = new Pen(Color.Black, float.Parse(node.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        obj.Width = float.Parse(node.Attributes["value"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Like the pen overload, except that a match replaces the brush with a new SolidBrush and size
    /// nodes are ignored; the last matching colour node wins.
    /// </summary>
    private void getProperty(ref Brush obj, XmlDocument xmldoc, string element, string property)
    {
        XmlNodeList nodeList = xmldoc.GetElementsByTagName(element)[0].ChildNodes;
        foreach (XmlNode node in nodeList)
        {
            if (node.Attributes?["property"]?.Value == property)
            {
                if (node.Attributes["hex"] != null && node.Name == "color")
                {
                    obj = new SolidBrush(ColorTranslator.FromHtml(node.Attributes["hex"].Value));
                }
                else if (node.Attributes["r"] != null && node.Attributes["g"] != null && node.Attributes["b"] != null && node.Name == "color")
                {
                    if (node.Attributes["a"] != null)
                    {
                        obj = new SolidBrush(Color.FromArgb(Int16.Parse(node.Attributes["a"].Value), Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value)));
                    }
                    else
                    {
                        obj = new SolidBrush(Color.FromArgb(Int16.Parse(node.Attributes["r"].Value), Int16.Parse(node.Attributes["g"].Value), Int16.Parse(node.Attributes["b"].Value)));
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Reads the font name and size from attributes of the element itself. The size must be a whole
    /// number because it goes through Int16.Parse. If either attribute is missing, the font is left
    /// unchanged.
    /// </summary>
    private void getFont(ref Font obj, XmlDocument xmldoc, string element)
    {
        XmlNode node = xmldoc.GetElementsByTagName(element)[0];
        if (node.Attributes["font"]!=null && node.Attributes["size"]!=null)
        {
            obj= new Font(node.Attributes["font"].Value, Int16.Parse(node.Attributes["size"].Value));
        }
    }

    /// <summary>
    /// Each pen takes its colour from one property and its width from a second. The colour call can
    /// create the pen, and the width call then widens that same object.
    /// </summary>
    public void UpdateFromFile()
    {
        ImageAttributes iattrApp;
        iattrApp = new ImageAttributes();
        iattrApp.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);
        iattrWhite = new ImageAttributes();
        iattrWhiteZone = new ImageAttributes();
        iattrBlackZone = new ImageAttributes();

        // SetColorKey(low, high) makes every colour between the two bounds transparent.
        iattrWhite.SetColorKey(Color.White, Color.White);
        iattrWhiteZone.SetColorKey(Color.FromArgb(224, 224, 224), Color.White);
        iattrBlackZone.SetColorKey(Color.Black, Color.FromArgb(32, 32, 32));

        // The dash styles are set on the existing pens. getProperty later changes only the colour
        // and width of those same objects, so the dash style is kept.
        pStateBorderPen.DashStyle = DashStyle.DashDot;
        pDistrictBorderPen.DashStyle = DashStyle.DashDot;
        pRailwayPen2.DashStyle = DashStyle.Dash;

        XmlDocument xmldoc = new XmlDocument();

        getProperty(ref bBuildingRoofBrush, xmldoc, "three_d_building", "roof");
        getProperty(ref bBuildingLeftSideBrush, xmldoc, "three_d_building", "darkside");
        getProperty(ref bBuildingRightSideBrush, xmldoc, "three_d_building", "brightside");

        getProperty(ref bCityGreenBrush, xmldoc, "grass", "fill");
        getProperty(ref bSeaWaterBrush, xmldoc, "water", "fill");
        getProperty(ref bTextLabelBrush, xmldoc, "textlabel", "fill");
        getProperty(ref pRiverWaterPen, xmldoc, "flow", "fill");
        getProperty(ref bBuildingBorderPen, xmldoc, "building", "border");
        getProperty(ref bBuildingBorderPen, xmldoc, "building", "bordersize");
        getProperty(ref pStateBorderPen, xmldoc, "border_state", "fill");
        getProperty(ref pStateBorderPen, xmldoc, "border_state", "bordersize");
        getProperty(ref pDistrictBorderPen, xmldoc, "border_district", "fill");
        getProperty(ref pDistrictBorderPen, xmldoc, "border_district", "bordersize");
        getProperty(ref pRailwayPen1, xmldoc, "railway", "fill");
        getProperty(ref pRailwayPen1 , xmldoc, "railway", "bordersize");
        getProperty(ref pRailwayPen2, xmldoc, "railway_small", "fill");
        getProperty(ref pRailwayPen2 , xmldoc, "railway_small", "bordersize");
        getProperty(ref pTextBorder, xmldoc, "textlabel", "border");
        getProperty(ref bTextFill, xmldoc, "textlabel", "fill");

        // The label font comes from the font and size attributes of the textlabel element.
        getFont(ref fTextStyle, xmldoc, "textlabel");

        getProperty(ref pRoadBorderPenDraft, xmldoc, "road_default", "border");
        getProperty(ref pRoadBorderPenDraft, xmldoc, "road_default", "bordersize");

        // All 30 zoom rows get 8 slots each, so any zoom from 0 to 29 can be indexed without
        // hitting a null row.
        for (int i = 0; i < 30; i++ )
        {
            pRoadCover[i]=new Pen[8];
            pRoadBorder[i] = new Pen[8];
            bRoadBorder[i] = new bool[8];
        }
        // Only zooms 18 down to 15 and levels 1 to 7 are read; level 0 and the other zooms keep
        // null pens and false flags.
        for (int i = 18; i > 14; i--)
        {
            for (int n = 1; n < 8; n++)
            {

                // The shared fill property sets the level's base pen, then road_zoom<i> overrides
                // it for this zoom. For example, zoom 16 at level 3 reads the road_level3
                // properties fill and then road_zoom16.
                getProperty(ref pRoadCover[i][n], xmldoc, "road_level" + n.ToString(), "fill");
                getProperty(ref pRoadCover[i][n], xmldoc, "road_level" + n.ToString(), "road_zoom" + i.ToString());

                // Border pens follow the same pattern, using border and then border_zoom<i>.
                getProperty(ref pRoadBorder[i][n], xmldoc, "road_level" + n.ToString(), "border");
                getProperty(ref pRoadBorder[i][n], xmldoc, "road_level" + n.ToString(), "border_zoom" + i.ToString());
                
                // A missing border or a border width of zero means the border is not drawn.
                bRoadBorder[i][n] = pRoadBorder[i][n] == null || pRoadBorder[i][n].Width == 0 ? false : true; 
            }
        }


    }

    /// <summary>
    /// Only the field initialisers run; the other pens, brushes, the font and the road rows stay
    /// null until assigned.
    /// </summary>
    public MapDrawingToolsXYZ()
    {
    }

    private void RegisterRoadCoverPen(int Scale, short NestLevel, Color Color, float Width)
    {
        if (Scale < 0 || Scale > 29) return;
        if (NestLevel < 0) return;
    }
    
    private Color GetColorFromHEX(string HEX)
    {
        string rr = HEX.Substring(1, 2);
        string gg = HEX.Substring(3, 2);
        string bb = HEX.Substring(5, 2);
        int r, g, b;

        r = (int)(ByteFromChar(rr[0]) * 16 + ByteFromChar(rr[1]));
        g = (int)(ByteFromChar(gg[0]) * 16 + ByteFromChar(gg[1]));
        b = (int)(ByteFromChar(bb[0]) * 16 + ByteFromChar(bb[1]));

        return Color.FromArgb(r, g, b);
    }

    private byte ByteFromChar(char c)
    {
        switch (c)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'a':
                return 10;
            case 'b':
                return 11;
            case 'c':
                return 12;
            case 'd':
                return 13;
            case 'e':
                return 14;
            case 'f':
                return 15;
            default:
                return 0;
        }
    }


}
}
