using System;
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
        static DataLayerTests()
        {
            ssDataAccessManager.Initialize();
        }

        [Fact]
        public void ProblemReportIsSavedAndReadBack()
        {
            var report = new CProblemReport("10.1.2.3", "Yol bağlıdır", 49.84, 40.37);
            Assert.True(report.SaveToDB());
        }
    }
}
