using System.Runtime.InteropServices;
using System.Text;
using TaltaRen;
using Xunit;

namespace Security.Tests.TaltaRenLib
{
    public class ByteArrayExtensionTests
    {
        [Theory]
        [InlineData("Security Stand-in Reader", "Security Stand-in Reader")]
        [InlineData("USB Smart Card Reader\0", "USB Smart Card Reader")]
        public void ToStringAutoReadsTheArrayUpToItsEndOrItsFirstNull(string text, string expected)
        {
            // Text in the platform's own character set (the one SetupAPI's Auto calls return),
            // without and with the terminating null that a registry string carries.
            byte[] bytes = (Marshal.SystemDefaultCharSize == 2 ? Encoding.Unicode : Encoding.UTF8).GetBytes(text);

            Assert.Equal(expected, bytes.ToStringAuto());
        }
    }
}
