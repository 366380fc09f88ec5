/*
 * Reads and writes application settings kept in an XML document whose root element is settings;
 * each path argument is an XPath taken relative to that root. The float, colour and integer
 * GetSetting overloads all read through the string overload and convert its text. PutSetting
 * creates any missing elements along the path, sets the text and saves the whole document back to
 * the same file on every call. The private getProperty helpers build Pen, Brush and Font objects
 * from attributes on child elements of a named element, and the hex helpers turn #rrggbb text into
 * a Color.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Globalization;

namespace Support.config
{
    public class ConfigFile
    {
        /// <summary>
        /// Held for the object's lifetime; PutSetting changes it in memory and then writes it out,
        /// so later reads see the new value without reloading.
        /// </summary>
        private XmlDocument xmldoc;
        private string ConfigFileName;

        public ConfigFile(string ConfigFileName)
        {
            xmldoc = new XmlDocument();
            this.ConfigFileName = ConfigFileName;
            // Any failure to load, such as a missing file or malformed XML, is swallowed and
            // replaced by an empty settings root. Every later read then returns its default, and
            // the first PutSetting writes a new file.
            try
            {
                xmldoc.Load(ConfigFileName);
            }
            catch
            {
                xmldoc.LoadXml("<settings></settings>");
            }
        }

        public float GetSetting(string xPath, float defaultValue)
        {
            // A missing node yields the empty string, which none of the parse attempts accepts, so
            // defaultValue comes back.
            string value = GetSetting(xPath, "");
            float val_flt = defaultValue;
            try
            {
                val_flt = float.Parse(value, NumberStyles.Float);
            }
            catch
            {
                // The retries cover files written with either decimal mark under the current
                // culture: "1.5" is tried as "1,5", then as "1.5" again. No attempt takes a group
                // separator, so a mark the culture does not use as decimal fails over to the next.
                value = value.Replace('.', ',');
                try
                {
                    val_flt = float.Parse(value, NumberStyles.Float);
                }
                catch
                {
                    value = value.Replace(',', '.');
                    try
                    {
                        val_flt = float.Parse(value, NumberStyles.Float);
                    }
                    catch
                    {
                        // do nothing
                    }
                }
            }
            // Still defaultValue when all three attempts failed.
            return val_flt;
        }

        /// <summary>
        /// Splits rgb or argb text such as r:12,g:34,b:56 into its pieces; empty pieces from
        /// doubled commas are dropped.
        /// </summary>
        private static char[] colorSeparators = new char[] { ',' };

        public System.Drawing.Color GetSetting(string xPath, System.Drawing.Color defaultValue)
        {
            // first try to get HEX informations
            string strHEX = GetSetting(xPath + "/hex", "");
            Color retColor = defaultValue;
            // A non-empty hex child wins over rgb and argb, and its result is returned even when
            // parsing fails; in that case the result is Color.Empty, not defaultValue.
            if (!String.IsNullOrEmpty(strHEX))
            {
                return GetColorFromHEX(strHEX);
            }
            // try RGB systems
            string strRGB = GetSetting(xPath + "/rgb", "");
            if (!String.IsNullOrEmpty(strRGB))
            {
                try
                {
                    string[] rgbs = strRGB.Split(colorSeparators, StringSplitOptions.RemoveEmptyEntries);
                    // Each piece must start with its channel letter in r, g, b order and hold its
                    // number from the third character on, so r:255,g:128,b:0 gives (255,128,0); a
                    // wrong first letter returns defaultValue.
                    if ((rgbs[0][0] != 'r') || (rgbs[1][0] != 'g') || (rgbs[2][0] != 'b'))
                        return defaultValue; // wrong order

                    string S_R = rgbs[0].Substring(2);
                    string S_G = rgbs[1].Substring(2);
                    string S_B = rgbs[2].Substring(2);

                    // Fewer than three pieces, non-numeric text or a number outside 0 to 255 all
                    // throw here, and the empty catch leaves retColor at defaultValue.
                    retColor = Color.FromArgb(Convert.ToInt32(S_R), Convert.ToInt32(S_G), Convert.ToInt32(S_B));
                    
                }
                catch
                {

                }
                return retColor;
                // use RGB color definition system                
            }

            string strARGB = GetSetting(xPath + "/argb", "");
            if (!String.IsNullOrEmpty(strARGB))
            {
                try
                {
                    string[] rgbs = strARGB.Split(colorSeparators, StringSplitOptions.RemoveEmptyEntries);
                    // Same layout with a leading alpha piece, e.g. a:128,r:255,g:0,b:0 gives alpha
                    // 128 and full red.
                    if ((rgbs[0][0] != 'a') || (rgbs[1][0] != 'r') || (rgbs[2][0] != 'g') || (rgbs[3][0] != 'b'))
                        return defaultValue; // wrong order
                    
                    string S_A = rgbs[0].Substring(2);
                    string S_R = rgbs[1].Substring(2);
                    string S_G = rgbs[2].Substring(2);
                    string S_B = rgbs[3].Substring(2);

                    retColor = Color.FromArgb(Convert.ToInt32(S_A), Convert.ToInt32(S_R), Convert.ToInt32(S_G), Convert.ToInt32(S_B));

                }
                catch
                {

                }
                return retColor;
                // use ARGB color definition system
            }

            // Reached only when none of hex, rgb or argb exists under xPath.
            return retColor;
        }

        /// <summary>
        /// The default is turned into text and parsed back, so a missing node returns defaultValue
        /// unchanged.
        /// </summary>
        public Int32 GetSetting(string xPath, Int32 defaultValue)
        {
            // Non-numeric text throws FormatException.
            return Convert.ToInt32(GetSetting(xPath, Convert.ToString(defaultValue)));
        }

        public void PutSetting(string xPath, Int32 value)
        {
             // Like the string overload, this saves the file at once.
             PutSetting(xPath, Convert.ToString(value));
        }

        public string GetSetting(string xPath, string defaultValue)
        {
            // The path is prefixed with settings/, so window/width selects settings/window/width;
            // when several nodes match, only the first is used.
            XmlNode SettingNode = xmldoc.SelectSingleNode("settings/" + xPath);
            if (SettingNode != null)
                return SettingNode.InnerText;
            else
                return defaultValue;
        }

        public void PutSetting(string xPath, string value)
        {
            XmlNode SettingNode = xmldoc.SelectSingleNode("settings/" + xPath);
            if (SettingNode == null)
                SettingNode = createMissingNode("settings/" + xPath);
            // Setting InnerText replaces any child elements of the node with one text node.
            SettingNode.InnerText = value;
            // Every put rewrites the whole file. A save failure, such as a read-only path, throws
            // to the caller after the in-memory document has already changed.
            xmldoc.Save(ConfigFileName);
        }


        /// <summary>
        /// Walks the full path one step at a time: for settings/a/b it checks settings, then
        /// settings/a, then settings/a/b. Whenever a step is missing it appends an empty element to
        /// the current parent, and it returns the last element. Each segment is used as an element
        /// name, so the path may hold only plain element names, with no predicates or attributes.
        /// </summary>
        private XmlNode createMissingNode(string xPath)
        {
            string[] names = xPath.Split('/');
            string searchPath = "";
            XmlNode node = null;
            XmlNode parent = xmldoc.SelectSingleNode("settings");
            foreach (String name in names)
            {
                searchPath += name;

                node = xmldoc.SelectSingleNode(searchPath);
                if (node == null)//create missing node
                    parent.InnerXml += "<" + name + "></" + name + ">";

                // The node is looked up again rather than reused, which picks up the element just
                // created.
                parent = xmldoc.SelectSingleNode(searchPath); ;

                searchPath += "/";
            }
            return parent;

        }

        private void getProperty(ref int obj, string element, string property)
        {
            try
            {
                XmlNode node = xmldoc.GetElementsByTagName(element)[0];
                if (node.Attributes["font"] != null && node.Attributes["size"] != null)
                {
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the first element with the given tag and scans the children whose property
        /// attribute matches. A color child with hex, or with r, g, b and an optional a, sets the
        /// pen colour; a size child with value sets the width. A null pen is created on first use,
        /// black when a size child creates it, and an existing pen is changed in place. Every child
        /// must be an element carrying a property attribute, or reading that attribute throws.
        /// </summary>
        private void getProperty(ref Pen obj, string element, string property)
        {
            XmlNodeList nodes = xmldoc.GetElementsByTagName(element)[0].ChildNodes;
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes["property"].Value == property)
                {
                    if ((node.Attributes["hex"] != null) && (node.Name == "color"))
                    {
                        if (obj == null)
                            obj = new Pen(ColorTranslator.FromHtml(node.Attributes["hex"].Value));
                        else
                            obj.Color = ColorTranslator.FromHtml(node.Attributes["hex"].Value);
                    }
                    else if ((node.Attributes["r"] != null) && (node.Attributes["g"] != null) && (node.Attributes["b"] != null) && (node.Name == "color"))
                    {
                        if (node.Attributes["a"] != null)
                        {
                            // Creates a pen with color from ARGB values
                            if (obj == null)
                                obj = new Pen(Color.FromArgb(
                                                   short.Parse(node.Attributes["a"].Value),
                                                   short.Parse(node.Attributes["r"].Value),
                                                   short.Parse(node.Attributes["g"].Value),
                                                   short.Parse(node.Attributes["b"].Value)));
                            else
                                obj.Color = Color.FromArgb(
                                                   short.Parse(node.Attributes["a"].Value),
                                                   short.Parse(node.Attributes["r"].Value),
                                                   short.Parse(node.Attributes["g"].Value),
                                                   short.Parse(node.Attributes["b"].Value));
                        }
                        else // use the normal RGB
                        {
                            if (obj == null)
                                obj = new Pen(Color.FromArgb(
                                                   short.Parse(node.Attributes["r"].Value),
                                                   short.Parse(node.Attributes["g"].Value),
                                                   short.Parse(node.Attributes["b"].Value)));
                            else
                                obj.Color = Color.FromArgb(
                                                   short.Parse(node.Attributes["r"].Value),
                                                   short.Parse(node.Attributes["g"].Value),
                                                   short.Parse(node.Attributes["b"].Value));
                        }
                    }
                    else if ((node.Attributes["value"] != null) && (node.Name == "size"))
                    {
                        if (obj == null)
                            obj = new Pen(Color.Black, short.Parse(node.Attributes["value"].Value));
                        else
                            obj.Width = short.Parse(node.Attributes["value"].Value);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Same scan as the Pen overload but for colour only. Each matching colour child replaces
        /// obj with a new SolidBrush, so the last matching child wins.
        /// </summary>
        private void getProperty(ref Brush obj, string element, string property)
        {
            XmlNodeList nodes = xmldoc.GetElementsByTagName(element)[0].ChildNodes;
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes["property"].Value == property)
                {
                    if ((node.Attributes["hex"] != null) && (node.Name == "color"))
                    {
                        obj = new SolidBrush(ColorTranslator.FromHtml(node.Attributes["hex"].Value));
                    }
                    else if ((node.Attributes["r"] != null) && (node.Attributes["g"] != null) && (node.Attributes["b"] != null) && (node.Name == "color"))
                    {
                        if (node.Attributes["a"] != null)
                        {
                            obj = new SolidBrush(Color.FromArgb(
                                               short.Parse(node.Attributes["a"].Value),
                                               short.Parse(node.Attributes["r"].Value),
                                               short.Parse(node.Attributes["g"].Value),
                                               short.Parse(node.Attributes["b"].Value)));

                        }
                        else
                        {
                            obj = new SolidBrush(Color.FromArgb(
                                               short.Parse(node.Attributes["r"].Value),
                                               short.Parse(node.Attributes["g"].Value),
                                               short.Parse(node.Attributes["b"].Value)));
                        }
                    }
                }
            }
        }

        private void getProperty(ref Font obj, string element)
        {
            XmlNode node = xmldoc.GetElementsByTagName(element)[0];
            if ((node.Attributes["font"] != null) && (node.Attributes["size"] != null))
            {
                // Only the first element with the tag is read, and size is parsed as a whole
                // number of points; when either attribute is absent the font is left unchanged.
                obj = new Font(node.Attributes["font"].Value, short.Parse(node.Attributes["size"].Value));
            }
        }

        /// <summary>
        /// creates a new color object from the HEX string
        /// </summary>
        /// <param name="HEX">Input HEX string #ff0000</param>
        Color GetColorFromHEX(string HEX)
        {
            Color RetVal;
            try
            {
                // Characters 1 to 6 are read as three two-digit hex pairs, so the leading
                // character (normally #) is skipped whatever it is. For example, #ff8000 gives
                // R=15*16+15=255, G=8*16+0=128 and B=0.
                string R = HEX.Substring(1, 2);
                string G = HEX.Substring(3, 2);
                string B = HEX.Substring(5, 2);

                int R_int = ByteFromChar(R[0]) * 16 + ByteFromChar(R[1]);
                int G_int = ByteFromChar(G[0]) * 16 + ByteFromChar(G[1]);
                int B_int = ByteFromChar(B[0]) * 16 + ByteFromChar(B[1]);

                RetVal = Color.FromArgb(R_int, G_int, B_int);
            }
            catch
            {
                // Strings shorter than seven characters make Substring throw and end up here.
                RetVal = Color.Empty;
            }

            return RetVal;
        }

        /// <summary>
        /// gets the byte index from a character, 
        /// for example '5' corresponds int(5)
        ///              'e' corresponds int(14)
        /// </summary>
        byte ByteFromChar(char c)
        {
            // Lower-casing makes upper-case digits such as F map to 15 as well.
            c = char.ToLowerInvariant(c);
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
                
                // Any other character counts as 0 instead of failing, so #zz0000 yields black
                // rather than an error.
                default:
                    return 0;
            }
        }

    }
}
