/*
 * Answers a session-aware HTTP request with the transport store's PTR entries as a bracketed,
 * comma-separated list of single-quoted names in the request's language. It resolves the culture,
 * sorts a copy of the list with that culture's comparison, then writes the text to the response.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Web;
using DGL.MCT.TMS;
using bwp.integration.culture;

namespace RequestHandling
{
    public sealed partial class RequestHandlerMapMenu : RequestHandlerBase, IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Each culture has one comparison, assigned once in the static constructor and reused by
        /// every request.
        /// </summary>
        private static Comparison<PTR> firstPtrComparison;
        private static Comparison<PTR> secondPtrComparison;
        private static Comparison<PTR> thirdPtrComparison;

        static RequestHandlerMapMenu()
        {
            firstPtrComparison = CompareRoutesByNameAz;
            secondPtrComparison = CompareRoutesByNameRu;
            thirdPtrComparison = CompareRoutesByNameEn;
        }

        /// <summary>
        /// Writes the map's public transport routes, ordered by their number, as a script array of
        /// their names in the visitor's language.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            dorsafen.WebCoordinator.StartWebRequest(dorsafen.WebCoordinator.WebRequestType.SimpleRequest);
            Cultures lang;
            SetLanguage(context, out lang);

            // Sorting a copy leaves the store's own list in its original order.
            List<PTR> routes = new List<PTR>(sme.DataProviderClasses.DataProvider.TMS_Store.List_PTR);
            // Cultures other than AZ and RU fall back to the third comparison, matching the
            // English names written below.
            routes.Sort(lang == Cultures.AZ ? firstPtrComparison : lang == Cultures.RU ? secondPtrComparison : thirdPtrComparison);

            StringBuilder sb = new StringBuilder("[");
            for (int i = 0; i < routes.Count; i++)
            {
                MultiLangName n = routes[i].Name;
                // A comma goes before every name except the first, so two routes give ['a','b']
                // and no routes give [].
                if (i > 0)
                    sb.Append(",");
                sb.Append("'").Append(FormatStringForHtml(lang == Cultures.AZ ? n.Name_az : lang == Cultures.RU ? n.Name_ru : n.Name_en)).Append("'");
            }
            sb.Append("]");
            context.Response.Write(sb.ToString());
        }
    }
}
