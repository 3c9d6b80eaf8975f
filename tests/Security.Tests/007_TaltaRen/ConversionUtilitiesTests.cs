/*
 * Tests TaltaRen's byte and string conversions: splitting a UTF-16 multi-string into its strings,
 * hex text in both directions, little-endian Int32 bytes, and a sixteen-digit UTC time string. It
 * also tests the CommonException message, which joins a text with its return code in hex and the
 * code's name.
 */
using System;
using System.Text;
using TaltaRen;
using Xunit;

namespace Security.Tests.TaltaRenLib
{
    public class ConversionUtilitiesTests
    {
        [Fact]
        public void SplitsARegistryMultiStringIntoItsStrings()
        {
            // SetupAPI hands hardware IDs over as REG_MULTI_SZ: UTF-16 strings, each ended by a
            // null, the list ended by one more.
            byte[] multiString = Encoding.Unicode.GetBytes("USB\\VID_08E6&PID_3437\0USB\\VID_08E6\0\0");

            // The input is UTF-16, and the extra null that ends the list yields no empty string.
            Assert.Equal(new[] { "USB\\VID_08E6&PID_3437", "USB\\VID_08E6" }, ConversionUtilities.ASCIIByteArrayToArrayOfUnicodeStrings(multiString));
        }

        [Fact]
        public void HexStringsRoundTripWithTheirSeparator()
        {
            byte[] atr = { 0x3B, 0x8F, 0x80, 0x01 };

            // Each byte becomes two upper-case hex digits joined by the separator, and the parser
            // reads the spaced form back.
            Assert.Equal("3B 8F 80 01", ConversionUtilities.ByteArrayToHexString(atr, " "));
            Assert.Equal(atr, ConversionUtilities.HexStringToByteArray("3B 8F 80 01"));
        }

        [Fact]
        public void AShortInt32ArrayIsReadAsLittleEndianPaddedWithZeros()
        {
            // Two bytes are padded with zeros to 01 02 00 00 and read little-endian as 0x0201,
            // which is 513.
            Assert.Equal(0x0201, ConversionUtilities.byteArrayToInt32(new byte[] { 0x01, 0x02 }));
            // A negative value keeps its sign through the four-byte round trip.
            Assert.Equal(-2, ConversionUtilities.byteArrayToInt32(ConversionUtilities.Int32ToByteArray(-2)));
        }

        [Theory]
        [InlineData("2024021314151600", true)]
        [InlineData("20240213141516", false)]
        public void ReadsAUtcTimeStringOfSixteenDigitsOnly(string utcTime, bool valid)
        {
            // The sixteen digits are year, month, day, hour, minute, second and two more; the
            // fourteen-digit form gives null.
            DateTime? result = ConversionUtilities.UtcTimeStringToDateTime(utcTime);

            Assert.Equal(valid ? new DateTime(2024, 2, 13, 14, 15, 16, DateTimeKind.Utc) : (DateTime?)null, result);
            // A parsed value comes back with Kind set to Utc.
            Assert.True(!valid || result.Value.Kind == DateTimeKind.Utc);
        }

        [Fact]
        public void AWrongLengthThrowsTheResourceTextFormattedWithTheExpectedLength()
        {
            // byteArrayToBool needs exactly one byte, so two bytes throw a CommonException with
            // INVALID_ARG.
            var ex = Assert.Throws<CommonException>(() => ConversionUtilities.byteArrayToBool(new byte[2]));

            Assert.Equal(CommonReturnCode.INVALID_ARG, ex.returnCode);
            Assert.StartsWith("The length of this byte array is not equal to 1.", ex.Message);
            // The code is written as eight upper-case hex digits after "0x".
            Assert.EndsWith("Common Error Code: (0x" + ((int)CommonReturnCode.INVALID_ARG).ToString("X8") + ") Invalid argument.", ex.Message);
        }

        [Theory]
        [InlineData(CommonReturnCode.NOT_FOUND, "Not found")]
        [InlineData((CommonReturnCode)500, "Unsupported operation")]
        public void ACommonExceptionNamesEveryDefinedCode(CommonReturnCode code, string text)
        {
            // The message is the text, the code in eight hex digits and the code's name. The cast
            // value 500 reads as "Unsupported operation".
            Assert.Equal("Card missing. Common Error Code: (0x" + ((int)code).ToString("X8") + ") " + text + ".", new CommonException("Card missing", code).Message);
        }
    }
}
