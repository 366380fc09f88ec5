/*
 * Tests the PDF reports that pdf.do builds on the started site by reading them back with pdftotext
 * and pdfimages, which must be runnable by name. The route test places start and finish flags
 * through graphicalengine.do, calculates a route, then fetches the report in three languages on
 * the same visitor, so the route is held across those requests. The problem report test saves a
 * report under a random IP, finds its row id by that IP, and requests its PDF.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DGL.GEO.TMS;
using Extra;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// The PDF reports of pdf.do on the started site, read back with poppler-utils (pdftotext, pdfimages).
    /// </summary>
    public class PdfTests
    {
        public PdfTests()
        {
            Database.Use();
        }

        /// <summary>Saves the PDF to a temp file ({0} in the arguments) and gives back what the poppler tool prints.</summary>
        static string Poppler(string tool, string arguments, byte[] pdf)
        {
            // The PDF goes to a temp file because both tools take a file path; the finally block
            // deletes it even when the tool fails.
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, pdf);
                // {0} in the arguments becomes the temp file path.
                var start = new ProcessStartInfo(tool, string.Format(arguments, file)) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
                using (var process = Process.Start(start))
                {
                    // Standard output is read to the end before WaitForExit, so a full output pipe
                    // cannot block the tool.
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return output;
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>The graphicalengine.do query part of a flag at a point of the sample map (degrees), in metres.</summary>
        static string Flag(double Lon, double Lat)
        {
            // Degrees are projected to a zoom-18 pixel and that pixel to Web Mercator metres. The
            // metres are truncated to whole numbers for cx and cy.
            int x = 0, y = 0;
            double mx = 0, my = 0;
            TMS_Calculator.Project_Spherical_Mercator_Degree_To_Pixel(ref Lon, ref Lat, ref x, ref y, 18);
            TMS_Calculator.Project_Spherical_Mercator_Pixel_To_Meter(ref x, ref y, ref mx, ref my, 18);
            return "&cx=" + (int)mx + "&cy=" + (int)my;
        }

        [Fact]
        public void RouteReportHasPictureTotalsAndFlaggedStepsInEachLanguage()
        {
            using (var visitor = new Site())
            {
                // From Nizami Street to Neftchilar Avenue; the fastest way turns into Behbudov Street.
                visitor.Get("graphicalengine.do?cm=ssf" + Flag(49.8355, 40.3725));
                visitor.Get("graphicalengine.do?cm=sff" + Flag(49.8385, 40.3665));
                // The start and finish flags must both be set before calcroute.
                visitor.Get("graphicalengine.do?cm=calcroute&t=f");
                // Each row holds the lng code and then the text lines the report must contain in
                // that language.
                foreach (var expected in new[] {
                    new[] { "az", "Ümumi məsafə : 1.2 km.", "Start: Nizami küçəsi", "Dön: Nizami küçəsi - Rəşid Behbudov küçəsi", "Finiş: (Ümumi məsafə: 1.2 km.) Neftçilər prospekti" },
                    new[] { "ru", "Общая длина : 1.2 км.", "Старт: улица Низами", "Повернуть: улица Низами - улица Рашида Бейбутова", "Финиш: (Общая длина: 1.2 km.) проспект Нефтяников" },
                    new[] { "en", "Total Length : 1.2 km.", "Start: Nizami Street", "Turn: Nizami Street - Rashid Behbudov Street", "Finish: (Total Length: 1.2 km.) Neftchilar Avenue" } })
                {
                    var answer = visitor.Get("pdf.do?lng=" + expected[0]);
                    Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
                    Assert.Equal("attachment", answer.Content.Headers.ContentDisposition.DispositionType);
                    byte[] pdf = answer.Content.ReadAsByteArrayAsync().Result;
                    string text = Poppler("pdftotext", "-enc UTF-8 {0} -", pdf);
                    for (int i = 1; i < expected.Length; i++)
                        Assert.Contains(expected[i], text);
                    Assert.Contains("007", text);
                    // Logo, the 800 x 500 route picture and one flag (A, B) on the start and finish rows.
                    string images = Poppler("pdfimages", "-list {0}", pdf);
                    // pdfimages -list prints one row per image with its width and height, which
                    // these patterns match.
                    Assert.Matches(@"image\s+800\s+500", images);
                    Assert.Equal(2, Regex.Matches(images, @"image\s+22\s+32").Count);
                }
            }
        }

        [Fact]
        public void ProblemReportHasItsPointMessageIPDateAndMapPicture()
        {
            // The random IP makes the MAX(id) query find only this report.
            string ip = "10." + Database.Unique(255) + "." + Database.Unique(255) + "." + Database.Unique(255);
            Assert.True(new CProblemReport(ip, "Küçədə işıq yoxdur", 49.8385, 40.3665).SaveToDB());
            int id = Convert.ToInt32(Database.PortalScalar("SELECT MAX([id]) FROM [Reports] WHERE [ip] = @ip",
                new SqlParameter("@ip", SqlDbType.VarChar) { Value = ip }));
            using (var visitor = new Site())
            {
                var answer = visitor.Get("pdf.do?lng=az&cm=rprtpr&id=" + id);
                Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
                byte[] pdf = answer.Content.ReadAsByteArrayAsync().Result;
                string text = Poppler("pdftotext", "-enc UTF-8 {0} -", pdf);
                Assert.Contains("(49.8385, 40.3665)", text);
                Assert.Contains("Küçədə işıq yoxdur", text);
                Assert.Contains("IP: " + ip, text);
                // The report carries the current day in dd-MM-yyyy form.
                Assert.Contains(DateTime.Now.ToString("dd-MM-yyyy"), text);
                // The 600 x 300 map picture from the site's own mapspic.do.
                Assert.Matches(@"image\s+600\s+300", Poppler("pdfimages", "-list {0}", pdf));

                // A missing, non-numeric or unknown id gives an empty body instead of a PDF.
                Assert.Empty(visitor.Bytes("pdf.do?lng=az&cm=rprtpr"));
                Assert.Empty(visitor.Bytes("pdf.do?lng=az&cm=rprtpr&id=x"));
                Assert.Empty(visitor.Bytes("pdf.do?lng=az&cm=rprtpr&id=" + int.MaxValue));
            }
        }
    }
}
