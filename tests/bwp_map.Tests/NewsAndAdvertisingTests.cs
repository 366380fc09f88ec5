/*
 * Tests news listing, the keyword cloud and the full advertisement lifecycle against the portal
 * database. Rows are seeded either directly with Database.PortalScalar or through the classes' own
 * calls, and languages come from Database.Unique so tests do not see each other's rows. The class
 * joins a collection that runs without parallelism, because InUse counts the data layer's shared
 * pool of access objects through reflection. The ad test also reads the ad's banner back through
 * the started site.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using dorsafen.services;
using dorsafen.sup;
using Support.dal;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary> The data layer's pool is counted here, so no other test may take from it meanwhile </summary>
    [CollectionDefinition("data access pool", DisableParallelization = true)]
    public class DataAccessPoolCollection { }

    /// <summary>
    /// News and keyword cloud (J13) and advertising (J14, J6 ad file) through CNews, CKeywordCloud,
    /// Advertisement and the procedures of db/bwp_portal.news_ads.sql.
    /// </summary>
    [Collection("data access pool")]
    public class NewsAndAdvertisingTests
    {
        /// <summary>
        /// Advertisement(Bank) looks up a POI by this id and the test expects its name "Nümunə
        /// obyekt", so the test database must hold that POI.
        /// </summary>
        const string Bank = "a1b2c3d4-0000-4000-8000-000000000001";

        /// <summary> the data access objects taken from the pool and not given back </summary>
        static int InUse()
        {
            // Reads the non-public static field DataAccessObjects of ssDataAccessManager and sums
            // ActiveClients. Renaming or retyping that field breaks this helper.
            var pool = (ssDataAccess[])typeof(ssDataAccessManager).GetField("DataAccessObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return pool.Sum(d => d.ActiveClients);
        }

        public NewsAndAdvertisingTests()
        {
            Database.Use();
        }

        static void AddNews(int langId, string title, DateTime date)
        {
            // News is inserted straight into the table, so GetFirstNews is tested only on reading.
            Database.PortalScalar("INSERT INTO [News] ([langId], [newsTitle], [Publish_Date]) VALUES (@langId, @title, @date)",
                new SqlParameter("@langId", SqlDbType.Int) { Value = langId },
                new SqlParameter("@title", SqlDbType.NVarChar) { Value = title },
                new SqlParameter("@date", SqlDbType.DateTime) { Value = date });
        }

        [Fact]
        public void NewsOfTheLanguageComeNewestFirst()
        {
            // The language is at least 100 and unique to this run. The other language, 1000000
            // higher, gets a news item that must not appear in the result.
            int lang = 100 + Database.Unique(1000000), other = lang + 1000000;
            AddNews(lang, "Köhnə xəbər", new DateTime(2024, 1, 5));
            AddNews(lang, "Yeni xəbər", new DateTime(2024, 3, 1, 9, 30, 0));
            AddNews(other, "Другая новость", new DateTime(2024, 2, 1));

            // GetFirstNews orders by Publish_Date descending, so the item added second comes
            // first.
            CNews[] news = CNews.GetFirstNews(lang);
            Assert.Equal(new[] { "Yeni xəbər", "Köhnə xəbər" }, news.Select(n => n.Title));
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), news[0].Date);
        }

        [Fact]
        public void KeywordCloudIsStoredAndReplacedPerLanguage()
        {
            int lang = 100 + Database.Unique(1000000);
            var cloud = new CKeywordCloud(lang);
            // Get returns null before any Set. A second Set replaces the first instead of adding
            // to it, and another language stays null.
            Assert.Null(cloud.Get());
            Assert.True(cloud.Set("<a>bank</a>"));
            Assert.True(cloud.Set("<a>метро</a>"));
            Assert.Equal("<a>метро</a>", cloud.Get());
            Assert.Null(new CKeywordCloud(lang + 1000000).Get());
        }

        [Fact]
        public void AdIsCommittedReadListedShownOnItsTabsAndDeleted()
        {
            byte[] banner = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            var ad = new Advertisement(Bank);
            // Id is -1 while no ad exists for this POI.
            Assert.Equal(-1, ad.Id);
            Assert.Equal("Nümunə obyekt", ad.POIName);
            ad.ClientName = "Müştəri";
            // Each call with true switches on one kind of ad, and CommitAd stores all of them at
            // once and sets Id.
            ad.SearchUpAd(true);
            ad.CatalogFlagAd(true, new byte[] { 0xFF, 0xD8 });
            ad.CatalogTypeAd(true, "12:1,40:0");
            ad.LeftPanelTextLinkAd(true, "http://example.az", "Bank", "24/7", false, true, false, false, false, false);
            ad.LeftPanelBannerAd(true, banner, "image/png", "http://example.az/b", 120, 60, false, false, false, false, false, true);
            Assert.True(ad.CommitAd());
            int id = ad.Id;
            Assert.True(id > 0);

            // The static lists SearchUpAds, CatalogFlag and CatalogTypes must include the new ad
            // right after the commit.
            Assert.Contains(new Guid(Bank), Advertisement.SearchUpAds);
            Assert.Contains(Advertisement.CatalogFlag, f => f.AdsId == id && f.POIId == new Guid(Bank));
            Assert.Contains(Advertisement.CatalogTypes, c => c[0] == "40" && c.Contains(Bank));

            // The pool count before the two reads must equal the count after, so both constructors
            // return every access object they take.
            int inUse = InUse();
            // The ad is read once by POI id and once by ad id, and both reads must give the same
            // fields.
            foreach (var read in new[] { new Advertisement(Bank), new Advertisement(id) })
            {
                Assert.Equal(id, read.Id);
                Assert.Equal(new Guid(Bank), new Guid(read.POIId));
                Assert.Equal("Müştəri", read.ClientName);
                // Types 1, 2, 5, 6 and 7 are expected on and 3 and 4 off, matching the five kinds
                // enabled before CommitAd.
                Assert.True(read.Types[1] && read.Types[2] && read.Types[5] && read.Types[6] && read.Types[7]);
                Assert.False(read.Types[3] || read.Types[4]);
                Assert.Equal(new[] { "12", "1", "40", "0" }, read.CatalogType.SelectMany(c => c));
                Assert.True(read.LeftPanelTextLink.IsInMainTab && !read.LeftPanelTextLink.IsInBusTab);
                Assert.Equal(120, read.LeftPanelBanner.Width);
            }
            Assert.Equal(inUse, InUse());

            // The text link is on the main tabs (8 to 11), the banner on the bus tab (1), neither on routes (5).
            AdsTextLinkItem[] links;
            AdsBannerItem[] banners;
            Advertisement.getLeftPanelAds(9, out links, out banners);
            Assert.Contains(links, l => l.ID == id && l.LinkHref == "http://example.az");
            Assert.DoesNotContain(banners, b => b.ID == id);
            Advertisement.getLeftPanelAds(1, out links, out banners);
            Assert.DoesNotContain(links, l => l.ID == id);
            Assert.Contains(banners, b => b.ID == id && b.FileType == "image/png" && b.BannerLink == "http://example.az/b");
            Advertisement.getLeftPanelAds(5, out links, out banners);
            Assert.DoesNotContain(links, l => l.ID == id);
            Assert.DoesNotContain(banners, b => b.ID == id);

            using (var visitor = new Site())
            {
                // The started site serves the banner under adsType=2 with its stored content type.
                // A non-numeric or unknown id gives an empty body.
                var answer = visitor.Get("pictures.do?cm=ads&adsId=" + id + "&adsType=2");
                Assert.Equal("image/png", answer.Content.Headers.ContentType.MediaType);
                Assert.Equal(banner, answer.Content.ReadAsByteArrayAsync().Result);
                Assert.Empty(visitor.Bytes("pictures.do?cm=ads&adsId=x&adsType=2"));
                Assert.Empty(visitor.Bytes("pictures.do?cm=ads&adsId=" + (id + 100000) + "&adsType=2"));
            }

            // Delete succeeds only once, after which the POI again has no ad (Id -1).
            Assert.True(Advertisement.Delete(id));
            Assert.False(Advertisement.Delete(id));
            Assert.Equal(-1, new Advertisement(Bank).Id);
        }
    }
}
