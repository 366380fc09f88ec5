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
            Assert.Equal((int)Cultures.LNG_AZ, context.Session["uiLanguage"]);
        }
    }
}
