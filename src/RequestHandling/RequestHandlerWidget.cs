/*
 * Answers widget requests. Query w=2 transfers to a static widget page chosen by language, and
 * cm=guiddtls returns the positions of listed points of interest. Base-class helpers read the
 * language and coordinates from the request first.
 */
using System;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace RequestHandling
{
public sealed class RequestHandlerWidget : RequestHandlerBase, IHttpHandler, IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        dorsafen.WebCoordinator.StartWebRequest(1);
        bwp.integration.culture.Cultures lang;
        this.SetLanguage(context, out lang);
        string commandType = context.Request.QueryString["cm"];
        string type = context.Request.QueryString["w"];
        double x, y;
        byte zoom, scale;
        this.SetCoordinates(context, out x, out y, out zoom, out scale);       
        // Azerbaijani Latin and Russian have their own pages; every other language gets the
        // English one.
        if (type == "2")
        {
            if (lang == bwp.integration.culture.Cultures.AzerbaijaniLatin) { context.Server.Transfer("widget_az.htm"); return; }
            if (lang == bwp.integration.culture.Cultures.Russian)          { context.Server.Transfer("widget_ru.htm"); return; }




            context.Server.Transfer("widget_en.htm"); return;


        }


        if (commandType == "guiddtls")
        {
            double xmin = int.MaxValue, xmax = int.MinValue;
            double ymin = int.MaxValue, ymax = int.MinValue;
            StringBuilder content = new StringBuilder();

            // Without objs, nothing is written to the response.
            if (context.Request.QueryString["objs"] == null) return; 

            string[] items = context.Request.QueryString["objs"].Split('*');
            
            // The reply is a JavaScript object literal with unquoted keys:
            // {success:true,pois:[{id,guid,x,y},...],xmin,xmax,ymin,ymax}. With no matching items,
            // the bounds keep their start values: int.MaxValue for the minima and int.MinValue for
            // the maxima.
            content.Append("{success:true,pois:[");
            bool first = true;
            // Items are separated by '*', and only the first 21 are looked at.
            for (int i = 0; (i < items.Length) && (i < 21); i++ )
            {
                
                Guid guid;
                // Only 32-character values are accepted, i.e. the digits-only GUID form; other
                // items and unknown GUIDs are skipped without notice.
                if (items[i].Length != 32 || !Guid.TryParse(items[i], out guid)) continue;
                DGL.MCT.TMS.POI poi = sme.DataProviderClasses.DataProvider.TMS_Store.Collection_POIs.Get_DataByID(guid); 
                
                if (poi == null) continue;
                if (!first) content.Append(",");

                double y10 = 0, x10 = 0;

                // Converts the stored spherical Mercator pixel coordinates at zoom 18 to meters.
                DGL.GEO.TMS.TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref poi.Graphics.X, ref poi.Graphics.Y, ref x10, ref y10, 18);
                content.Append("{");
                content.AppendFormat("id:{0},guid:'{1}',x:{2},y:{3}", poi.ID_Index, poi.ID_POI, (int)x10, (int)y10);
                content.Append("}");
                first = false;

                if (xmin > x10) xmin = x10;
                if (xmax < x10) xmax = x10;
                if (ymin > y10) ymin = y10;
                if (ymax < y10) ymax = y10;
            }
            content.AppendFormat("],xmin:{0},xmax:{1},ymin:{2},ymax:{3}", (int)xmin, (int)xmax, (int)ymin, (int)ymax);
            content.Append("}");    
            context.Response.Write(content.ToString());
        }

 
    }
}

}
