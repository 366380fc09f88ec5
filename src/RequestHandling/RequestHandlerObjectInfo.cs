/*
 * HTTP handler that serves a small directory of map objects as HTML and images, choosing what to
 * send from the "o" parameter. "lgpoi" writes a legend table of every POI type, "imgpoi" streams
 * one type's icon as JPEG, and any other value writes a root page whose links lead back to this
 * handler. The legend's img tags request the imgpoi branch by type code, so those two branches
 * work as a pair over POI_MainGIS. Every request first calls WebCoordinator.StartWebRequest, and
 * pages are written straight to the response with Response.Write.
 */
using System;
using System.Drawing.Imaging;
using System.Web;
using bwp.integration.culture;
using dorsafen;
using dorsafen.bll;
using dorsafen.dal;
using dorsafen.dal.small;
using dorsafen.sup;
using Support.sup;

namespace RequestHandling
{
    public sealed class RequestHandlerObjectInfo : IHttpHandler
    {
        #region IHttpHandler Members
        public void ProcessRequest(HttpContext context)
        {
            WebCoordinator.StartWebRequest(1);
            string request_type = GetRequestParametrAsString(context.Request, "o");
            string old_request_type = GetRequestParametrAsString(context.Request, "b");
            string id = GetRequestParametrAsString(context.Request, "id");
            // The match is exact and case-sensitive on the trimmed value; anything that is not
            // "lgpoi" or "imgpoi" falls through to the root page.
            if (request_type == "lgpoi")
            {
                GetLegendPOI_En(context);
                return;
            }
            if (request_type == "imgpoi")
            {
                GetImagePOI_En(context, id);
                return;
            }
            GetRootCatalog_En(context);            
        }
        /// <summary>
        /// Returns true, which lets ASP.NET reuse one instance across requests; the class keeps no
        /// per-request fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }
        #endregion
        /// <summary>
        /// Request.Params merges query string, form, cookies and server variables; a key that is
        /// absent or appears more than once, as in ?o=a&amp;o=b, yields "", so such requests get
        /// the root page.
        /// </summary>
        private string GetRequestParametrAsString(HttpRequest Request, string Key)
        {
            string[] values = Request.Params.GetValues(Key);
            if (values == null) return "";
            else if (values.Length != 1) return "";
            return values[0].Trim();
        }
        private void GetRootCatalog_En(HttpContext context)
        {
            // Markup is written piece by piece straight to the response; the declared charset is
            // iso-8859-1.
            context.Response.Write("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">");
            context.Response.Write("<html><head><title>");
            context.Response.Write("Object Directory");
            context.Response.Write("</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">");
            context.Response.Write("</head><body>");
            context.Response.Write("<p>Object Directory</p>");
            context.Response.Write("<p>Settlements</p>");
            context.Response.Write("<p><a href=\"oinfo.do?o=rds&b=A\">Streets</a></p>");
            context.Response.Write("<p><a href=\"oinfo.do?o=lgpoi\">Legend POI</a></p>");
            context.Response.Write("<p><a href=\"index.htm\">Home Page</a></p>");
            context.Response.Write("</body></html>");
        }
        private void GetLegendPOI_En(HttpContext context)
        {
            context.Response.Write("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">");
            context.Response.Write("<html><head><title>");
            context.Response.Write("Legend  POI");
            context.Response.Write("</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">");
            context.Response.Write("</head><body>");
            context.Response.Write("<p>Legend POI</p>");
            context.Response.Write("<table>");
            context.Response.Write("<tr>");
            context.Response.Write("<td style=\"width: 100px;\">Icon</td>");
            context.Response.Write("<td style=\"width: 100px;\">Code</td>");
            context.Response.Write("<td style=\"width: 200px;\">Type</td>");
            context.Response.Write("<td style=\"width: 200px;\">SubType</td>");
            context.Response.Write("</tr>");
            // One row per entry of POI_MainGIS.TypeCollection, in index order.
            for (int i = 0; i < POI_MainGIS.TypeCollection.Count; i++)
            {
                TypeStructure2D Record = POI_MainGIS.TypeCollection[i];
                context.Response.Write("<tr>");
                // The icon URL carries the plain code while the next cell pads it to seven digits,
                // so code 42 displays as "0000042" but requests id=42.
                context.Response.Write("<td><img src=oinfo.do?o=imgpoi&id=" + Record.Code.ToString() + " /></td>");
                context.Response.Write("<td>" + Record.Code.ToString("0000000") + "</td>");
                context.Response.Write("<td>" + Record.Type_en + "</td>");
                context.Response.Write("<td>" + Record.SubType_en + "</td>");
                context.Response.Write("</tr>");
            }
            context.Response.Write("</table>");
            context.Response.Write("</body></html>");
        }
        private void GetImagePOI_En(HttpContext context,string sid)
        {
            int id = 0;
            try
            {
                // A non-numeric or out-of-range id returns at once, leaving an empty response
                // body.
                id = Convert.ToInt32(sid);
            }
            catch { return; }
            // The cast requires Images to return a Bitmap or null.
            System.Drawing.Bitmap Image = (System.Drawing.Bitmap)POI_MainGIS.Images(id);
            if (Image == null)
                return;
            // Clears anything already buffered so the body is only the image, which may then be
            // cached for five minutes and is always encoded as JPEG.
            context.Response.Clear();
            context.Response.Cache.SetMaxAge(new TimeSpan(0, 5, 0));
            context.Response.ContentType = "image/jpeg";
            Image.Save(context.Response.OutputStream, ImageFormat.Jpeg);
        }
    }
}
