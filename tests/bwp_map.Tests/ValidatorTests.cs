/*
 * Checks the display names GetPOIName builds from two numbers, a category word and a name, for
 * each culture.
 */
using bwp.integration.culture;
using Support.sup;
using Xunit;

namespace bwp_map.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void POINamesGetTheCategoryWording()
        {
            Assert.Equal("Метро: Сахил", Validator.GetPOIName(9, 2, "Метро", "Сахил", Cultures.RU));
            Assert.Equal("Metro: Sahil", Validator.GetPOIName(9, 2, "Metro", "Sahil", Cultures.AZ));
            // With 20, the second number picks city (3) or village (9) wording, and the bracketed
            // part of the AZ name is replaced.
            Assert.Equal("Bakı şəhəri", Validator.GetPOIName(20, 3, null, "Bakı (paytaxt)", Cultures.AZ));
            Assert.Equal("Город Баку", Validator.GetPOIName(20, 3, null, "Баку", Cultures.RU));
            Assert.Equal("Mardakan village", Validator.GetPOIName(20, 9, null, "Mardakan", Cultures.EN));
            Assert.Equal("Hotel: Khazar", Validator.GetPOIName(2, 1, "Hotel", "Khazar", Cultures.EN));
            // A name that already ends with the category word is kept as it is rather than
            // prefixed.
            Assert.Equal("Khazar Hotel", Validator.GetPOIName(2, 1, "Hotel", "Khazar Hotel", Cultures.EN));
            Assert.Equal("Bus: 28 May", Validator.GetPOIName(9, 1, "Bus", "28 May", Cultures.EN));
        }
    }
}
