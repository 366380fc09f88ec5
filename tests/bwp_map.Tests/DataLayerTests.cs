using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using Extra;
using Support.dal;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// The data layer through the real SqlClient and the SQL Server stand-in that scripts/test.sh starts.
    /// </summary>
    public class DataLayerTests
    {
        public DataLayerTests()
        {
            Database.Use();
        }

        /// <summary>An IP address no earlier run has used.</summary>
        static string NewIP()
        {
            return "10." + Database.Unique(255) + "." + Database.Unique(255) + "." + Database.Unique(255);
        }

        [Fact]
        public void ProblemReportIsSavedAndReadBack()
        {
            string ip = NewIP();
            var report = new CProblemReport(ip, "Yol bağlıdır", 49.84, 40.37);
            Assert.Equal(CProblemReport.ErrorType.NoError, report.Error);
            Assert.True(report.SaveToDB());

            int id = Convert.ToInt32(Database.PortalScalar("SELECT MAX([id]) FROM [Reports] WHERE [ip] = @ip",
                new SqlParameter("@ip", SqlDbType.VarChar) { Value = ip }));
            var read = new CProblemReport();
            Assert.True(read.GetByID(id));
            Assert.Equal(ip, read.IP);
            Assert.Equal("Yol bağlıdır", read.Message);
            Assert.Equal(49.84, read.X);
            Assert.Equal(40.37, read.Y);
            Assert.Equal(DateTime.Now.ToString("dd-MM-yyyy"), read.Date);

            Assert.False(new CProblemReport().GetByID(int.MaxValue));
        }

        [Fact]
        public void FeedbackFromANewIPPassesAndIsStored()
        {
            string ip = NewIP();
            var feedback = new CFeedback(7, ip, "Aygün", "aygun@example.az", "Xəritə çox yaxşıdır");
            Assert.Equal(CFeedback.ErrorType.NoError, feedback.Error);
            Assert.True(feedback.SaveToDB());

            object[] row = Database.PortalRow("SELECT [UserID], [Name], [Email], [Msg], [Answer_to] FROM [Feedbacks] WHERE [IP] = @ip",
                new SqlParameter("@ip", SqlDbType.VarChar) { Value = ip });
            Assert.NotNull(row);
            Assert.Equal(7, Convert.ToInt32(row[0]));
            Assert.Equal("Aygün", row[1]);
            Assert.Equal("aygun@example.az", row[2]);
            Assert.Equal("Xəritə çox yaxşıdır", row[3]);
            Assert.Equal("aygun@example.az", row[4]);
        }

        [Fact]
        public void AnIPWithAHundredStoredReportsIsRefused()
        {
            string ip = NewIP();
            // 99 entries through the program's own save paths (feedback and problem reports share the count).
            for (int i = 0; i < 99; i++)
            {
                bool saved = i % 2 == 0
                    ? new CFeedback(0, ip, "n", "e@example.az", "m" + i).SaveToDB()
                    : new CProblemReport(ip, "m" + i, 49.84, 40.37).SaveToDB();
                Assert.True(saved);
            }
            var ninetyNinth = new CFeedback(0, ip, "n", "e@example.az", "one more");
            Assert.Equal(CFeedback.ErrorType.NoError, ninetyNinth.Error);
            Assert.True(ninetyNinth.SaveToDB());

            Assert.Equal(CFeedback.ErrorType.IPLimit, new CFeedback(0, ip, "n", "e@example.az", "refused").Error);
            Assert.Equal(CProblemReport.ErrorType.IPLimit, new CProblemReport(ip, "refused", 49.84, 40.37).Error);
            Assert.Equal(CFeedback.ErrorType.NoError, new CFeedback(0, NewIP(), "n", "e@example.az", "other IP").Error);
        }

        [Fact]
        public void NewPOISuggestionIsStoredWithAndWithoutAPoint()
        {
            string withPoint = "Çayxana " + Guid.NewGuid(), withoutPoint = "Kitabxana " + Guid.NewGuid();
            Assert.True(new CAddNewPOI(49.8412, 40.3777, withPoint, "Şirin çay", "Nizami küçəsi 5", "+994 12 111 11 11").SaveToDB());
            Assert.True(new CAddNewPOI(0, 0, withoutPoint, "Kitablar", "Füzuli küçəsi 2", "info@example.az").SaveToDB());

            const string sql = "SELECT [X], [Y], [KratkoeOpisanie], [Street_az], [KontaktnoeLico], [New_ADDed] FROM [TempFirm] WHERE [FirmName] = @name";
            object[] row = Database.PortalRow(sql, new SqlParameter("@name", SqlDbType.NVarChar) { Value = withPoint });
            Assert.NotNull(row);
            Assert.Equal(49.8412, row[0]);
            Assert.Equal(40.3777, row[1]);
            Assert.Equal("Şirin çay", row[2]);
            Assert.Equal("Nizami küçəsi 5", row[3]);
            Assert.Equal("+994 12 111 11 11", row[4]);
            Assert.Equal(true, row[5]);

            row = Database.PortalRow(sql, new SqlParameter("@name", SqlDbType.NVarChar) { Value = withoutPoint });
            Assert.NotNull(row);
            Assert.Equal(DBNull.Value, row[0]);
            Assert.Equal(DBNull.Value, row[1]);
            Assert.Equal("Kitablar", row[2]);
            Assert.Equal("Füzuli küçəsi 2", row[3]);
            Assert.Equal("info@example.az", row[4]);
            Assert.Equal(true, row[5]);
        }

        [Fact]
        public void SampleBuildingIsReadWithItsImageAtItsZoom18Pixel()
        {
            // db/bwp_map.sql holds the sample building at 49.8370 E, 40.3700 N: spherical Mercator at zoom 18.
            double w = 256.0 * (1 << 18), lat = 40.37 * Math.PI / 180;
            double x = (49.837 + 180) / 360 * w;
            double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * w;

            ssDataAccess dataAccess = ssDataAccessManager.GetDataAccess();
            var buildings = dataAccess.GetAllBuildings();
            ssDataAccessManager.ReleaseDataAccess(dataAccess);

            var building = buildings.Single(b => Math.Abs(b.Figure[0][0].X - x) <= 2 && Math.Abs(b.Figure[0][0].Y - y) <= 2);
            Assert.InRange(building.Figure[0][0].X, 42844720, 42844724);
            Assert.InRange(building.Figure[0][0].Y, 25315731, 25315735);
            Assert.NotNull(building.Image);
            Assert.Equal(new Size(24, 20), building.Image.Size);
        }

        [Fact]
        public void SamplePOIThumbnailAndPictureAreReturned()
        {
            ssDataAccess dataAccess = ssDataAccessManager.GetDataAccess();
            byte[] thumbnail = dataAccess.GetPOIThumbnailBytes("a1b2c3d4-0000-4000-8000-000000000001");
            byte[] upperCase = dataAccess.GetPOIThumbnailBytes("A1B2C3D4-0000-4000-8000-000000000001");
            byte[] unknown = dataAccess.GetPOIThumbnailBytes("a1b2c3d4-0000-4000-8000-0000000000ff");
            int[] pictureIds = dataAccess.GetPOIPictureIds("a1b2c3d4-0000-4000-8000-000000000001");
            byte[] pictureById = dataAccess.GetPOIPictureBytes(pictureIds.Single());
            byte[] pictureByPoint = dataAccess.GetPOIPictureBytes(49.8375, 40.3705);
            ssDataAccessManager.ReleaseDataAccess(dataAccess);

            Assert.NotNull(pictureById);
            Assert.Equal(pictureByPoint, pictureById);

            Assert.NotNull(thumbnail);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, thumbnail.Take(2));
            using (var image = new Bitmap(new MemoryStream(thumbnail)))
                Assert.Equal(new Size(16, 12), image.Size);
            Assert.Equal(thumbnail, upperCase);
            Assert.Null(unknown);
        }
    }
}
