/*
 * Checks that ToStringAuto turns every array of 1 to 64 bytes, all of them 'A', into a string of
 * exactly that many A characters.
 */
using System.Linq;
using GARRADEX.CardCAPICSP.HardwareProfiling;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    public class ByteExtensionsTests
    {
        [Fact]
        public void BytesWithoutATerminatorGiveJustTheirText()
        {
            for (var length = 1; length <= 64; length++)
            {
                Assert.Equal(new string('A', length), Enumerable.Repeat((byte)'A', length).ToArray().ToStringAuto());
            }
        }
    }
}
