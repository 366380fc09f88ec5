/*
 * Acts as one browser against the running site: a single HttpClient with a cookie container keeps
 * the session cookie across calls, and redirects are not followed, so tests see them as responses.
 * Every method blocks on .Result and joins Url and the relative path by plain concatenation, so
 * the base must end with a slash, as the default does.
 */
using System;
using System.Net;
using System.Net.Http;

namespace bwp_map.Tests
{
    /// <summary>
    /// A visitor of the site that scripts/test.sh starts (BWP_SITE_URL), keeping its session cookie.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("BWP_SITE_URL") ?? "http://127.0.0.1:8080/map/";
        readonly HttpClient client;

        public Site()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });
            client.Timeout = TimeSpan.FromMinutes(2);
        }

        public HttpResponseMessage Get(string relative)
        {
            return client.GetAsync(Url + relative).Result;
        }

        public byte[] Bytes(string relative)
        {
            // The status is not checked, so an error page comes back as its body.
            return Get(relative).Content.ReadAsByteArrayAsync().Result;
        }

        public string Text(string relative)
        {
            return Get(relative).Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
