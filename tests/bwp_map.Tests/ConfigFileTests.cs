using System.Drawing;
using System.Globalization;
using System.IO;
using Support.config;
using Xunit;

namespace bwp_map.Tests
{
    public class ConfigFileTests
    {
        static ConfigFile Load(string xml)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            return new ConfigFile(path);
        }

        [Fact]
        public void SettingsFallBackToDefaults()
        {
            var c = Load("<settings><a><n>12</n><big>40000</big><f>1.5</f><s>text</s></a></settings>");
            Assert.Equal(12, c.GetSetting("a/n", 0));
            Assert.Equal(40000, c.GetSetting("a/big", 0));
            Assert.Equal(1.5f, c.GetSetting("a/f", 0f));
            Assert.Equal("text", c.GetSetting("a/s", ""));
            Assert.Equal(7, c.GetSetting("a/missing", 7));
            Assert.Equal("d", new ConfigFile("/nonexistent.xml").GetSetting("a/s", "d"));
        }

        [Fact]
        public void DecimalsReadWithEitherMarkUnderACommaCulture()
        {
            var c = Load("<settings><a><dot>1.5</dot><comma>2,5</comma></a></settings>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(1.5f, c.GetSetting("a/dot", 0f));
                Assert.Equal(2.5f, c.GetSetting("a/comma", 0f));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ColoursReadHexRgbAndArgb()
        {
            var c = Load("<settings><h><hex>#e5ff00</hex></h><r><rgb>r:1,g:2,b:3</rgb></r><w><rgb>g:1,r:2,b:3</rgb></w><t><argb>a:10,r:1,g:2,b:3</argb></t></settings>");
            Assert.Equal(Color.FromArgb(229, 255, 0).ToArgb(), c.GetSetting("h", Color.Red).ToArgb());
            Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), c.GetSetting("r", Color.Red).ToArgb());
            Assert.Equal(Color.Red, c.GetSetting("w", Color.Red));
            Assert.Equal(Color.FromArgb(10, 1, 2, 3).ToArgb(), c.GetSetting("t", Color.Red).ToArgb());
        }

        [Fact]
        public void PutSettingCreatesTheKeyAndSaves()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<settings/>");
            new ConfigFile(path).PutSetting("x/y", 42);
            Assert.Equal(42, new ConfigFile(path).GetSetting("x/y", 0));
        }
    }
}
