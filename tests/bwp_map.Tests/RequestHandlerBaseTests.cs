/*
 * Tests the request handler's query parsing by inheriting RequestHandlerBase, so SetLanguage and
 * SetCoordinates can be called directly on hand-built HttpContext objects that carry a query
 * string and an in-process session. The language test copies the session's "uiLanguage" value into
 * a fresh context to check that a language chosen once is used again when the query has none.
 */
using System.IO;
using System.Web;
using System.Web.SessionState;
using bwp.integration.culture;
using RequestHandling;
using Xunit;

namespace bwp_map.Tests
{
    public class RequestHandlerBaseTests : RequestHandlerBase
    {
        static HttpContext Context(string query)
        {
            var context = new HttpContext(new HttpRequest("x.do", "http://127.0.0.1/map/x.do", query), new HttpResponse(new StringWriter()));
            // A hand-built HttpContext has no session, and SetLanguage stores its choice there, so
            // one is attached here.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("s", new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            return context;
        }

        [Fact]
        public void LanguageComesFromQueryThenFromSession()
        {
            var context = Context("lng=az");
            Cultures lang;
            SetLanguage(context, out lang);
            Assert.Equal(Cultures.AZ, lang);

            var next = Context("");
            next.Session["uiLanguage"] = context.Session["uiLanguage"];
            SetLanguage(next, out lang);
            Assert.Equal(Cultures.LNG_AZ, lang);

            // An unknown language code falls back to English.
            SetLanguage(Context("lng=xx"), out lang);
            Assert.Equal(Cultures.English, lang);
        }

        [Fact]
        public void CoordinatesAreClampedAndScaleGivesZoom()
        {
            double cx, cy; byte cs, cz;
            SetCoordinates(Context("cx=49.85&cy=40.37&cs=30"), out cx, out cy, out cs, out cz);
            Assert.Equal(49.85, cx, 6);
            Assert.Equal(40.37, cy, 6);
            // A scale of 30 is clamped to 22.
            Assert.Equal(22, cs);
            Assert.Equal(4, cz);

            SetCoordinates(Context("cx=49,85&cy=40,37"), out cx, out cy, out cs, out cz);
            Assert.Equal(49.85, cx, 6);
            Assert.Equal(40.37, cy, 6);

            // An unparsable cx becomes 0; with cs=12 the expected zoom is 4 here but 14 below,
            // where cz is absent.
            SetCoordinates(Context("cx=bad&cs=12&cz=2"), out cx, out cy, out cs, out cz);
            Assert.Equal(0, cx);
            Assert.Equal(4, cz);

            SetCoordinates(Context("cs=12"), out cx, out cy, out cs, out cz);
            Assert.Equal(14, cz);
        }
    }
}
