/*
 * Shared helpers for HTTP handlers that read the UI language and map-view values from the query
 * string. SetLanguage takes "lng" if it is ru, az or en, otherwise the number stored in session,
 * otherwise English, and writes the choice back to session so later requests without "lng" keep
 * it. SetCoordinates parses centre, scale and zoom, clamps scale and zoom to fixed ranges, and
 * derives a zoom from the scale when only the scale is given.
 */
using System;
using System.Web;
using bwp.integration.culture;
using Support.sup;

namespace RequestHandling
{
    public class RequestHandlerBase
    {
        protected void SetLanguage(HttpContext context, out Cultures CurrentLanguage)
        {
            string l = context.Request.QueryString["lng"];
            if (l == "ru")
                CurrentLanguage = Cultures.Russian;
            else if (l == "az")
                CurrentLanguage = Cultures.Azeri;
            else if (l == "en")
                CurrentLanguage = Cultures.English;
            else
            {
                // 0 means nothing usable in session: a missing key converts to 0, and a
                // non-numeric value throws, is swallowed, and leaves 0.
                int i = 0;
                try
                {
                    i = Convert.ToInt32(context.Session["uiLanguage"]);
                }
                catch { }
                if (i == 0)
                    i = (int)Cultures.English;
                CurrentLanguage = (Cultures)i;
            }
            // Needs an active session; it is written on every path, so an explicit "lng" replaces
            // the stored choice.
            context.Session["uiLanguage"] = (int)CurrentLanguage;
        }
        protected void SetCoordinates(HttpContext context, out double dcx, out double dcy, out byte ics, out byte icz)
        {
            // Every output starts at 0, which stands for "not given"; a parse failure leaves the
            // value at 0.
            dcx = 0; dcy = 0; ics = 0; icz = 0;
            string cx = context.Request.QueryString["cx"];
            string cy = context.Request.QueryString["cy"];
            string cs = context.Request.QueryString["cs"];
            string cz = context.Request.QueryString["cz"];
            if (cx != "")
            {
                try { dcx = Transformations.String2DoubleEx(cx); }
                catch (Exception) { }
            }
            if (cy != "")
            {
                try { dcy = Transformations.String2DoubleEx(cy); }
                catch (Exception) { }
            }
            if (cs != "")
            {
                try { ics = Byte.Parse(cs); }
                catch (Exception) { }
            }
            // The scale is clamped only when given: cs=5 becomes 8 and cs=30 becomes 22, while
            // cs=300 overflows Byte.Parse and stays 0.
            if (ics != 0)
            {
                if (ics < 8) ics = 8;
                if (ics > 22) ics = 22;
            }
            if (cz != "")
            {
                try { icz = Byte.Parse(cz); }
                catch (Exception) { }
            }
            // Zoom is clamped to 4..18 in the same way.
            if (icz != 0)
            {
                if (icz < 4) icz = 4;
                if (icz > 18) icz = 18;
            }
            // Derives zoom from the clamped scale: cs=12 with no cz gives 26-12=14, so scales
            // 8..22 map to zooms 18..4, which is exactly the zoom range.
            if ((icz == 0 && ics != 0) )
                icz = (byte)((26 - ics));
            
        }
        public bool IsReusable
        {
            get { return true; }
        }
    }
}
