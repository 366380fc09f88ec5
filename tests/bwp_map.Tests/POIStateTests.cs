/*
 * Tests the on/off flags of POIStateTypeSubtype. getTypesStatus renders keys 1 to 11 as an
 * eleven-character string, with key k at position k; null state bytes leave every flag off.
 */
using DGL.goparameters;
using Xunit;

namespace bwp_map.Tests
{
    public class POIStateTests
    {
        [Fact]
        public void LayersAreOffUntilSwitchedOn()
        {
            POIStateTypeSubtype S = new POIStateTypeSubtype((byte[])null);
            Assert.Equal("00000000000", S.getTypesStatus());
            // Key 12 lies beyond the eleven keys: setting it has no effect and getStatus(12) stays
            // false. Key 7 shows as the seventh character.
            S.setStatus(7, true);
            S.setStatus(12, true);
            Assert.True(S.getStatus(7));
            Assert.False(S.getStatus(0));
            Assert.False(S.getStatus(12));
            Assert.Equal("00000010000", S.getTypesStatus());
        }

        [Fact]
        public void StateBytesSwitchKeysFromOne()
        {
            // State bytes map to keys from 1: {1, 0, 1} switches on keys 1 and 3, giving "101"
            // followed by eight zeros.
            POIStateTypeSubtype S = new POIStateTypeSubtype(new byte[] { 1, 0, 1 });
            Assert.True(S.getStatus(1));
            Assert.False(S.getStatus(2));
            Assert.True(S.getStatus(3));
            Assert.Equal("10100000000", S.getTypesStatus());
        }
    }
}
