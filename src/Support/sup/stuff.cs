/*
 * Static helpers turn a distance in metres or a time in minutes into short display text in az, en
 * or ru wording. Two small record classes pair an ID with a name for sorting and for writing lists
 * out as JavaScript-literal or XML text. The list writers escape every value themselves before
 * putting it into the output.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Support.sup
{
    public class Stuff
    {
        /// <summary>
        /// Distance is in metres: 850 gives "850 m."; from 1000 on it switches to kilometres with
        /// one decimal, so 2345 gives "2.3 km." (the decimal mark follows the current culture).
        /// </summary>
        public static string FormatDistanceToM_az(double Distance)
        {
            // Rounding happens after this comparison, so 999.6 prints as 1000 m. instead of
            // switching to kilometres.
            if (Distance < 1000.0)
                return Distance.ToString("0") + " m.";
            else
                return (Distance / 1000.0).ToString("#.0") + " km.";
        }

        public static string FormatDistanceToM_en(double Distance)
        {
            // Same thresholds and output as the az variant.
            if (Distance < 1000.0)
                return Distance.ToString("0") + " m.";
            else
                return (Distance / 1000.0).ToString("#.0") + " km.";
        }

        public static string FormatDistanceToM_ru(double Distance)
        {
            // Same thresholds as the other variants, with the units written in Cyrillic.
            if (Distance < 1000.0)
                return Distance.ToString("0") + " м.";
            else
                return (Distance / 1000.0).ToString("#.0") + " км.";
        }

        /// <summary>
        /// Both parts are truncated, not rounded: 135.7 gives 2 hours and 15 minutes, 59.9 gives 59
        /// minutes, and anything under one minute gives 0.
        /// </summary>
        public static string FormatTimeToM_az(double Time)
        {
            int Hours = (int)(Time / 60);
            // The cast truncates toward zero before the remainder is taken, so a negative input
            // such as -30 keeps Hours at 0 and prints -30 minutes.
            int Minutes = (int)Time;
            Minutes %= 60;
            return Hours == 0 ? Minutes.ToString() + " dəq." : Hours.ToString() + " saat " + Minutes.ToString() + " dəq.";
        }

        public static string FormatTimeToM_en(double Time)
        {
            int Hours = (int)(Time / 60);
            int Minutes = (int)Time;
            Minutes %= 60;
            // With zero hours only minutes are shown; otherwise both parts appear even when
            // minutes are 0, e.g. 120 gives 2 hours 0 min.
            return Hours == 0 ? Minutes.ToString() + " min." : Hours.ToString() + " hours " + Minutes.ToString() + " min.";
        }

        public static string FormatTimeToM_ru(double Time)
        {
            int Hours = (int)(Time / 60);
            int Minutes = (int)Time;
            Minutes %= 60;
            return Hours == 0 ? Minutes.ToString() + " мин." : Hours.ToString() + " час. " + Minutes.ToString() + " мин.";
        }
    }

    /// <summary>
    /// Pairs a string ID with a display name, both held in public mutable fields.
    /// </summary>
    public class Record_ID_Name
    {
        public string ID;
        public string Name;

        public Record_ID_Name(string ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }

        /// <summary>
        /// Fits List.Sort as a Comparison; it uses culture-sensitive string comparison, and a null
        /// Name on the first record throws.
        /// </summary>
        public static int CompareByNames(Record_ID_Name O1, Record_ID_Name O2)
        {
 	        return O1.Name.CompareTo(O2.Name);
        }

        /// <summary>
        /// generate JSON string from the records
        /// </summary>
        public static string ToJSON(List<Record_ID_Name> OL)
        {
            StringBuilder SB = new StringBuilder(512);

            // Keys are unquoted and strings are single-quoted, so the result is a JavaScript
            // object literal, e.g. {success:true,rows:[{'id':'7','nm':'Quba'}]}; an empty list
            // gives rows:[].
            SB.Append("{");
            SB.Append("success:true,");
            SB.Append("rows:[");

            for (int i = 0; i < OL.Count; ++i)
            {
                Record_ID_Name O = OL[i];
                if (i > 0)
                    SB.Append(",");

                SB.Append("{");
                SB.Append("'id':'" + EscapeJsString(O.ID) + "',");
                // The name is first trimmed and its quotes and backslashes turned into spaces,
                // then escaped; the ID is only escaped.
                SB.Append("'nm':'" + EscapeJsString(FormatStringForHtml(O.Name)) + "'");
                SB.Append("}");
            }

            SB.Append("]");
            SB.Append("}");


            return SB.ToString();
        }

        /// <summary>
        /// generate XML string from the records
        /// </summary>
        public static string ToXML(List<Record_ID_Name> OL)
        {
            StringBuilder SB = new StringBuilder(512);
            SB.Append(@"<?xml version=""1.0"" encoding=""utf-8"" ?>" + Environment.NewLine);
            SB.Append(@"<message success=""true"">" + Environment.NewLine );
            SB.Append(@"<rows>" + Environment.NewLine );


            for (int i = 0; i < OL.Count; ++i)
            {
                Record_ID_Name O = OL[i];

                SB.Append(@"<row>" + Environment.NewLine );
                // SecurityElement.Escape replaces <, >, &, double and single quotes with XML
                // entities, so a value cannot break the element structure.
                SB.Append(@"<id>" + SecurityElement.Escape(O.ID) + @"</id>" + Environment.NewLine);
                SB.Append(@"<nm>" + SecurityElement.Escape(O.Name) + @"</nm>" + Environment.NewLine);
                SB.Append(@"</row>" + Environment.NewLine);
            }


            SB.Append(@"</rows>" + Environment.NewLine);
            SB.Append(@"</message>" + Environment.NewLine);

            return SB.ToString();
        }

        /// <summary>
        /// prepare the input string for further inclusion in the HTML output
        /// </summary>
        static private string FormatStringForHtml(string S)
        {
            if (string.IsNullOrEmpty(S))
            {
                return "";
            }
            return S.Trim().Replace("'", " ").Replace("\"", " ").Replace(@"\", " ");
        }

        /// <summary>
        /// escapes a value for a single-quoted script string literal
        /// </summary>
        static private string EscapeJsString(string S)
        {
            if (S == null)
            {
                return "";
            }
            return S.Replace(@"\", @"\\").Replace("'", @"\'").Replace("<", @"\u003c").Replace(">", @"\u003e").Replace("&", @"\u0026");
        }
    }

    /// <summary>
    /// Integer-ID variant of the record; ParentID stays 0 when the two-argument constructor is
    /// used.
    /// </summary>
    public class Record_IID_Name
    {
        public int ID;
        public string Name;
        public int ParentID;

        public Record_IID_Name(int ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
        }

        public Record_IID_Name(int parentID, int ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
            this.ParentID = parentID;
        }

        public static int CompareByNames(Record_IID_Name O1, Record_IID_Name O2)
        {
            return O1.Name.CompareTo(O2.Name);
        }

    }
}
