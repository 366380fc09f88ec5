/*
 * Reads display_poi.xml from the configuration folder and returns one icon entry for each
 * qualifying poi_subtype element, keyed by its type and subtype values.
 */
using System.Collections.Generic;
using System.Xml;

namespace dorsafen.services
{
    public class POIConfiguration
    {
        public static List<POIIcon> getIcons()
        {
            List<POIIcon> Res = new List<POIIcon>();

            XmlDocument XD = new XmlDocument();
            // With no resolver, references in the file to external resources are not fetched.
            XD.XmlResolver = null;
            XD.Load(Support.config.ssToolSettings.configurationPath + "display_poi.xml");

            XmlNodeList XL = XD.SelectNodes("/settings/poi_type/poi_subtype");

            foreach (XmlNode N in XL)
            {
                // The icon is taken from the first child node only; a subtype with no children, or
                // whose first child is not an element (a comment or text), is skipped.
                XmlNode First = N.FirstChild;
                XmlAttribute Icon = First != null && First.Attributes != null ? First.Attributes["icon"] : null;
                XmlAttribute Value = N.Attributes["value"];
                XmlAttribute TypeValue = N.ParentNode.Attributes["value"];

                if (Icon != null && Value != null && TypeValue != null)
                {
                    // A non-numeric value makes int.Parse throw, which ends the whole load.
                    int Tp = int.Parse(TypeValue.InnerText);
                    int St = int.Parse(Value.InnerText);

                    if (Tp != 20)
                    {
                        POIIcon I = new POIIcon();
                        I.Icon = Icon.InnerText;
                        // The type goes above the low eight bits and the subtype is added below,
                        // so type 5 with subtype 3 gives 1283. A subtype of 256 or more carries
                        // into the type part.
                        I.ID = (Tp << 8) + St;
                        Res.Add(I);
                    }
                }            
            }

            return Res;

        }
    }

    public class POIIcon
    {
        public int ID;
        public string Icon;
    }
}
