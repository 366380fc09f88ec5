/*
 * Checks script-string escaping, null parsing to a double, and building outline distance read from
 * a raw Int32 buffer written with BinaryWriter.
 */
using System.IO;
using Support.bll.gobjects;
using Support.sup;
using Xunit;

namespace bwp_map.Tests
{
    public class SupportTests
    {
        [Fact]
        public void ScriptStringsEscapeBackslashesBeforeQuotes()
        {
            Assert.Equal(@"C:\\dir\\ O\'Neil \""x\"" end\\", Transformations.String2HTMLString1(@"C:\dir\ O'Neil ""x"" end\"));
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled too: \' becomes \\' and then \\\'.
            Assert.Equal(@"\\\'", Transformations.String2HTMLString1(@"\'"));
        }

        [Fact]
        public void String2DoubleGivesNaNForNull()
        {
            Assert.True(double.IsNaN(Transformations.String2Double(null)));
        }

        [Fact]
        public void BuildingOutlineDistanceIsInUnitsOf1024()
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // unused Int32, one polygon of four points around (10240, 20480)
            foreach (int n in new[] { 0, 1, 4, 9216, 19456, 11264, 19456, 11264, 21504, 9216, 21504 })
                writer.Write(n);
            // The buffer holds the eleven Int32 values above, four bytes each.
            var building = new Building(data.ToArray(), 1, 5, "B");

            Assert.Equal(0, building.DistanceQ(10240, 20480));
            // The expected 25 is 3² + 4², the squared offset from the square's centre in units of
            // 1024; measured from its nearest corner it would be 13.
            Assert.Equal(9 + 16, building.DistanceQ(10240 + 3 * 1024, 20480 + 4 * 1024));
        }
    }
}
