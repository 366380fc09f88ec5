/*
 * Serves binary images over HTTP for two query forms. A single poiid parameter returns that
 * point's thumbnail as JPEG, and cm=ads with integer adsId and adsType returns a stored ad file
 * with its stored MIME type. Both branches fetch bytes through a pooled ssDataAccess that is
 * released in a finally block, then clear the response and write the bytes to the output stream.
 * The two checks run one after the other in the same request, not as alternatives.
 */
using System;
using System.Web;

using dorsafen;
using Support.dal;


namespace RequestHandling
{
    /// <summary>
    /// Summary description for reguestHandlerPictures
    /// </summary>
    public sealed class RequestHandlerPictures : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            WebCoordinator.StartWebRequest(WebCoordinator.WebRequestType.SimpleRequest);

            // check the type of the query. we may handle more than one query type

            // get the input parameters
            String[] poiIDparamList = context.Request.Params.GetValues("poiid");

            // if we have requested a POI image
            if ((poiIDparamList != null) && (poiIDparamList.Length == 1))
            {
                // get the POI thumbnail
                String poiID = poiIDparamList[0];

                ssDataAccess dla = ssDataAccessManager.GetDataAccess();
                byte[] data;
                try
                {
                    data = dla.GetPOIThumbnailBytes(poiID);
                }
                finally
                {
                    ssDataAccessManager.ReleaseDataAccess(dla);
                }


                // send the response back
                context.Response.Clear();
                // The content type is set before the null check, so a missing thumbnail still ends
                // as an empty image/jpg response.
                context.Response.ContentType = "image/jpg";
                    
                // if the image doesn't exist
                if (data == null)
                    return;

                // After writing the thumbnail the method does not return; it goes on to the ad
                // check below.
                context.Response.OutputStream.Write(data, 0, data.Length);
            }

            // check if we have requested an ad
            string format = string.Empty;
            // The thumbnail branch reads Params, which merges query string, form, cookies and
            // server variables, while the ad branch reads only the query string.
            if (context.Request.QueryString["cm"] != null)
                format = context.Request.QueryString["cm"];

            if (format == "ads")
            {
                int adsId = -1;
                int adsType = -1;
                // A missing or non-numeric adsId or adsType makes int.Parse throw, and the catch
                // ends the request without writing anything.
                try
                {
                    adsId = int.Parse(context.Request.QueryString["adsId"]);
                    adsType = int.Parse(context.Request.QueryString["adsType"]);
                }
                catch (Exception)
                {
                    return;
                }

                byte[] data;
                string mimeType;
                ssDataAccess dla = ssDataAccessManager.GetDataAccess();
                bool ret;
                try
                {
                    ret = dla.getAdsFile(adsId, adsType, out data, out mimeType);
                }
                finally
                {
                    ssDataAccessManager.ReleaseDataAccess(dla);
                }

                // When the lookup fails nothing is cleared or written.
                if (ret)
                {
                    // send the response back
                    context.Response.Clear();
                    context.Response.ContentType = mimeType;
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                // The handler keeps no fields, so ASP.NET may serve many requests with one
                // instance.
                return true;
            }
        }

    }
}
