/*
 * Supplies an exception that pairs a message with a CommonReturnCode, a lock-guarded four-letter
 * counter, and array, byte and reflection helpers. CommonException.Message and
 * CommonReturnCodeUtils render a code as an eight-digit hex number followed by the text from its
 * StringValue attribute. AlphaCounter keeps four uppercase ASCII letters packed into one int and
 * advances the last letter with carry into the earlier ones. It converts the value to a string
 * only after checking it, through ByteArraySearch, against a table of byte sequences. The counter
 * methods, ToStringAuto, GetCommonReturnCodeAsString and GetPropertyInfo catch and log their own
 * exceptions through NLog, while the array helpers throw.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using NLog;

namespace TaltaRen
{
    /// <summary>
    /// Exception that carries an optional free-text message and a CommonReturnCode. Callers read
    /// the code back through returnCode and the combined text through Message.
    /// </summary>
    public class CommonException : Exception
    {
        /// <summary>
        /// Text supplied by the caller. The code-only constructor leaves it empty, and then Message
        /// consists of the code line alone.
        /// </summary>
        protected string _commonMessage;
        protected CommonReturnCode _value;

        /// <summary>
        /// Message-only form. The code is set to RETURN_CODE_NOT_SET rather than left at the
        /// default 0, which would read as SUCCESS.
        /// </summary>
        public CommonException(string message)
        {
            _commonMessage = message;
            _value = CommonReturnCode.RETURN_CODE_NOT_SET;
        }

        public CommonException(CommonReturnCode value)
        {
            _commonMessage = string.Empty;
            _value = value;
        }

        public CommonException(string message, CommonReturnCode value)
        {
            _commonMessage = message;
            _value = value;
        }

        /// <summary>
        /// Builds the text on every read: the caller's message, punctuated to end with a period,
        /// then "Common Error Code: (0x…) " plus the code's text and a final period. For example,
        /// "Disk full" with INDEX_OUT_OF_RANGE gives "Disk full. Common Error Code: (0x0000000E) "
        /// followed by that member's text.
        /// </summary>
        public override string Message
        {
            get
            {
                string message = string.Empty;
                CommonReturnCode retCode = _value;

                if (!string.IsNullOrEmpty(_commonMessage))
                {
                    message = _commonMessage;

                    // Walks back from the last character. Trailing spaces are skipped but
                    // remembered, an existing period ends the scan with no change, and the first
                    // other character gets a period inserted after it.
                    bool encounteredSpace = false;
                    // The loop stops before index 0, so the first character is never examined and
                    // a one-character message gets no punctuation.
                    for (int idx = _commonMessage.Length - 1; idx > 0; idx--)
                    {
                        if (message[idx] == ' ')
                        {
                            encounteredSpace = true;
                        }
                        else if (message[idx] == '.')
                        {
                            // A message that already ends in a period, with or without trailing
                            // spaces, is kept as is, so "Done." is followed directly by "Common
                            // Error Code" with no space between.
                            break;
                        }
                        else
                        {
                            // When spaces already follow that character, only '.' is added, so
                            // "Disk full " becomes "Disk full. ". Otherwise ". " is added so the
                            // code text does not run into the message.
                            if (encounteredSpace == true)
                            {
                                message = message.Insert((idx + 1), ".");
                            }
                            else
                            {
                                message = message.Insert((idx + 1), ". ");
                            }
                            break;
                        }
                    }
                }

                // Negative values are looked up by their absolute value, so -14 prints as
                // INDEX_OUT_OF_RANGE. Only the printed text changes; returnCode still gives the
                // stored negative value.
                if (((int)retCode) < 0)
                {
                    retCode = (CommonReturnCode)Math.Abs((int)retCode);
                }

                // A value with no enum member keeps its own number but borrows UNSUPPORTED's text,
                // so (CommonReturnCode)500 prints as (0x000001F4) followed by the Unsupported
                // operation text.
                if (Enum.IsDefined(typeof(CommonReturnCode), retCode))
                {
                    message += "Common Error Code: (0x" + ((int)retCode).ToString("X8") + ") " + retCode.ToStringValue() + ".";
                }
                else
                {
                    message += "Common Error Code: (0x" + ((int)retCode).ToString("X8") + ") " + (CommonReturnCode.UNSUPPORTED).ToStringValue() + ".";
                }    

                return message;
            }
        }

        /// <summary>
        /// The code exactly as given to the constructor, without the absolute-value mapping that
        /// Message applies. GetAlphaCounterString and IncrementCounter pass it on to their callers.
        /// </summary>
        public CommonReturnCode returnCode
        {
            get { return _value; }
        }
    }

    public class CommonReturnCodeUtils
    {
        /// <summary>
        /// Formats a code as its eight-digit hex value plus its StringValue text, with no trailing
        /// period; INDEX_OUT_OF_RANGE becomes (0x0000000E) followed by its text. If formatting
        /// throws, the error is logged and an empty string is returned.
        /// </summary>
        public static string GetCommonReturnCodeAsString(CommonReturnCode cRes)
        {
            string strCode = string.Empty;

            try
            {
                strCode = "(0x" + ((int)cRes).ToString("X8") + ") " + cRes.ToStringValue();
            }
            catch (Exception ex)
            {
                strCode = string.Empty;

                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error("Exception occcurred - " + ex.Message);
            }

            return strCode;
        }
    }

    /// <summary>
    /// Four-letter counter running from AAAA to ZZZZ. Callers set a start with an initializeCounter
    /// overload, read the letters with GetAlphaCounterString and advance with IncrementCounter.
    /// Reading does not advance the counter, so a caller that gets INVALID_FORMAT for a restricted
    /// combination must increment and read again to move past it.
    /// </summary>
    public class AlphaCounter
    {
        /// <summary>
        /// Four ASCII letters packed one per byte. The most significant byte is the first letter
        /// and the least significant byte the last, so ABCD is stored as 0x41424344.
        /// </summary>
        private int _internalCounter;

        /// <summary>
        /// Default list of byte sequences. GetAlphaCounterString refuses a counter whose four
        /// letters contain any of them at any position. A sequence longer than four bytes can never
        /// match.
        /// </summary>
        private byte[][] _restrictions = {
            new byte[] {0x41, 0x53, 0x53},
            new byte[] {0x43, 0x55, 0x4D},
            new byte[] {0x54, 0x49, 0x54},
            new byte[] {0x4E, 0x4F, 0x42},
            new byte[] {0x4E, 0x55, 0x54},
            new byte[] {0x46, 0x55, 0x43},
            new byte[] {0x46, 0x55, 0x4B},
            new byte[] {0x53, 0x4F, 0x44},
            new byte[] {0x53, 0x45, 0x58},
            new byte[] {0x4A, 0x49, 0x5A},
            new byte[] {0x47, 0x49, 0x54},
            new byte[] {0x43, 0x55, 0x4E, 0x54},
            new byte[] {0x44, 0x49, 0x43, 0x4B},
            new byte[] {0x54, 0x57, 0x41, 0x54},
            new byte[] {0x57, 0x41, 0x4E, 0x4B},
            new byte[] {0x53, 0x48, 0x49, 0x54},
            new byte[] {0x54, 0x49, 0x54, 0x53},
            new byte[] {0x50, 0x49, 0x53, 0x53},
            new byte[] {0x41, 0x52, 0x53, 0x45},
            new byte[] {0x43, 0x4C, 0x55, 0x4E},
            new byte[] {0x43, 0x4F, 0x43, 0x4B},
            new byte[] {0x50, 0x4F, 0x4F, 0x50},
            new byte[] {0x43, 0x4C, 0x41, 0x4D},
            new byte[] {0x44, 0x55, 0x4D, 0x50},
            new byte[] {0x46, 0x4C, 0x41, 0x50},
            new byte[] {0x46, 0x45, 0x43, 0x4B},
            new byte[] {0x42, 0x49, 0x4E, 0x54},
            new byte[] {0x43, 0x55, 0x4E, 0x59},
            new byte[] {0x43, 0x55, 0x4E, 0x49},
            new byte[] {0x41, 0x52, 0x53, 0x4F},
            new byte[] {0x46, 0x55, 0x43, 0x54},
            new byte[] {0x42, 0x55, 0x47, 0x41},
            new byte[] {0x42, 0x49, 0x43, 0x48},
            new byte[] {0x42, 0x49, 0x54, 0x43},
            new byte[] {0x43, 0x4C, 0x49, 0x54},
            new byte[] {0x41, 0x4E, 0x55, 0x53},
            new byte[] {0x42, 0x4F, 0x4F, 0x42},
            new byte[] {0x53, 0x4C, 0x55, 0x54},
            new byte[] {0x53, 0x4C, 0x41, 0x47},
            new byte[] {0x53, 0x4C, 0x49, 0x54},
            new byte[] {0x57, 0x41, 0x4E, 0x47},
            new byte[] {0x42, 0x41, 0x4C, 0x4C},
            new byte[] {0x46, 0x52, 0x49, 0x47},
            new byte[] {0x43, 0x52, 0x41, 0x50},
            new byte[] {0x4D, 0x49, 0x4E, 0x47},
            new byte[] {0x50, 0x52, 0x49, 0x43},
            new byte[] {0x50, 0x52, 0x49, 0x4B},
            new byte[] {0x47, 0x41, 0x53, 0x48},
            new byte[] {0x53, 0x48, 0x41, 0x47},
            new byte[] {0x42, 0x4F, 0x4E, 0x4B},
            new byte[] {0x54, 0x41, 0x52, 0x54},
            new byte[] {0x52, 0x41, 0x50, 0x45},
            new byte[] {0x50, 0x45, 0x4E, 0x49},
            new byte[] {0x42, 0x4F, 0x4C, 0x58},
            new byte[] {0x47, 0x55, 0x4E, 0x54},
            new byte[] {0x47, 0x41, 0x50, 0x45},
        };

        /// <summary>
        /// Guards both _internalCounter and _restrictions; every member that reads or writes them
        /// takes this lock.
        /// </summary>
        private object _guard = new object();

        /// <summary>
        /// The counter starts at 0, which lies outside the letter range. Until an initializeCounter
        /// overload is called, GetAlphaCounterString and IncrementCounter fail with
        /// INDEX_OUT_OF_RANGE.
        /// </summary>
        public AlphaCounter()
        {
            _internalCounter = 0x0;
        }

        /// <summary>
        /// Replaces the default restriction table. A null table is rejected here with INVALID_ARG,
        /// although the restrictions setter accepts null and thereby turns filtering off.
        /// </summary>
        public AlphaCounter(byte[][] restrictions)
        {
            if (restrictions == null)
            {
                throw new CommonException("array of restrictions (jagged array) is invalid", CommonReturnCode.INVALID_ARG);
            }
            _restrictions = restrictions;
            _internalCounter = 0x0;
        }

        /// <summary>
        /// The raw packed value as laid out in _internalCounter, not the letters.
        /// </summary>
        public int activeCounter
        {
            get { lock (_guard) { return _internalCounter; } }
        }

        /// <summary>Initializes the counter value to begin the count at the minimum possible
        /// "AAAA" if called with no argument supplied.</summary>
        public void initializeCounter()
        {
            // Resets to AAAA, which is 0x41414141. All four bytes are equal, so the shift order
            // does not matter here.
            lock (_guard)
            {
                _internalCounter = 0x00000000;
                byte byte1 = 0x41; // starting position (min. value)
                byte byte2 = 0x41; // starting position (min. value)
                byte byte3 = 0x41; // starting position (min. value)
                byte byte4 = 0x41; // starting position (min. value)

                _internalCounter += byte1;
                _internalCounter += (byte2 << 8);
                _internalCounter += (byte3 << 16);
                _internalCounter += (byte4 << 24);
            }
        }

        /// <summary>Sets the counter to the supplied value if it lies between "AAAA"
        /// and "ZZZZ". Returns true if successful, false otherwise</summary>
        public bool initializeCounter(int counter)
        {
            // Accepts any int from 0x41414141 through 0x5A5A5A5A. Only the whole value is bounded,
            // so 0x41414200 passes here and is then refused by GetAlphaCounterString and
            // IncrementCounter, which check each byte. A failure is logged, returns false and
            // leaves the counter unchanged.
            bool res = true;

            try
            {
                lock (_guard)
                {
                    if ((counter < 0x41414141) || (counter > 0x5A5A5A5A))
                    {
                        throw new CommonException("Supplied counter argument is out of range", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }
                    else
                    {
                        _internalCounter = counter;
                    }
                }
            }
            catch (Exception ex)
            {
                string errStr = string.Empty;
                res = false; // indicate failure

                if (ex.GetType() == typeof(CommonException))
                {
                    errStr = "Common exception occurred: " + ex.Message;
                }
                else
                {
                    errStr = "Exception occurred: " + ex.Message + ".";
                }
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }

            return res;
        }

        /// <summary>Sets the counter from the first four characters of the supplied
        /// string. Returns true if successful, false otherwise</summary>
        public bool initializeCounter(string counter)
        {
            bool res = true;

            try
            {
                lock (_guard)
                {
                    if (string.IsNullOrWhiteSpace(counter))
                    {
                        throw new CommonException("The counter string argument is invalid", CommonReturnCode.INVALID_ARG);
                    }
                    else
                    {
                        // The pattern anchors only the start, so any string whose first four
                        // characters are uppercase A–Z is accepted and the rest is ignored.
                        // "ABCDxyz" sets the counter to ABCD, while "abcd" or "AB" fails.
                        Regex regEx = new Regex("^[A-Z]{4}");
                        if (regEx.Matches(counter).Count == 0)
                        {
                            throw new CommonException("The presented string is of an invalid format", CommonReturnCode.INVALID_ARG);
                        }
                        else
                        {
                            // The first character goes to the most significant byte, matching the
                            // order in which GetAlphaCounterString reads it back: "ABCD" gives
                            // 0x41424344.
                            byte[] counterArr = Encoding.ASCII.GetBytes(counter);
                            _internalCounter = counterArr[3];
                            _internalCounter += (counterArr[2] << 8);
                            _internalCounter += (counterArr[1] << 16);
                            _internalCounter += (counterArr[0] << 24);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string errStr = string.Empty;
                res = false; // indicate failure

                if (ex.GetType() == typeof(CommonException))
                {
                    errStr = "Common exception occurred: " + ex.Message;
                }
                else
                {
                    errStr = "Exception occurred: " + ex.Message + ".";
                }
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }

            return res;
        }

        /// <summary>
        /// Returns and replaces the table itself, not a copy. Setting it to null disables the
        /// restriction check in GetAlphaCounterString.
        /// </summary>
        public byte[][] restrictions
        {
            get { lock (_guard) { return _restrictions; } }
            set { lock (_guard) { _restrictions = value; } }
        }

        /// <summary>
        /// Turns the packed value into its four-letter string without changing it. On failure the
        /// out string is empty and the return value is the CommonException's code, or EXCEPTION for
        /// any other exception. The error is logged rather than thrown.
        /// </summary>
        public CommonReturnCode GetAlphaCounterString(out string outCounterString)
        {
            CommonReturnCode retCode = CommonReturnCode.SUCCESS;
            int barrel_0 = 0, barrel_1 = 0, barrel_2 = 0, barrel_3 = 0;
            string counterString = string.Empty;
            byte[] counter = null;

            try
            {
                lock (_guard)
                {
                    // Values above ZZZZ are refused before the bytes are split.
                    if (_internalCounter > 0x5A5A5A5A)
                    {
                        throw new CommonException("All Alpha Counter Barrels exhausted!", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    // barrel_0 is the last letter and barrel_3 the first; each must lie in
                    // 0x41..0x5A.
                    barrel_0 = (_internalCounter) & 0xFF;
                    barrel_1 = (_internalCounter & 0xFF00) >> 8;
                    barrel_2 = (_internalCounter & 0xFF0000) >> 16;
                    barrel_3 = ((int)(_internalCounter & 0xFF000000) >> 24);

                    if (barrel_0 < 0x41 || barrel_0 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #1 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_1 < 0x41 || barrel_1 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #2 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_2 < 0x41 || barrel_2 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #3 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_3 < 0x41 || barrel_3 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #4 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }
                    // The bytes are laid out most significant first, so the string reads in the
                    // same order that initializeCounter(string) took it in.
                    counter = new byte[] { (byte)barrel_3, (byte)barrel_2, (byte)barrel_1, (byte)barrel_0 };

                    // search our restricted strings, msb to lsb
                    if (restrictions != null)
                    {
                        // Reading restrictions through the property re-enters _guard on the same
                        // thread, which the C# lock permits.
                        foreach (var restriction in restrictions)
                        {
                            // A restricted sequence that matches at any offset within the four
                            // letters rejects the whole string with INVALID_FORMAT. The counter
                            // stays where it is.
                            if (counter.ByteArraySearch(restriction) != -1)     // alphacounter string is restricted!
                            {
                                throw new CommonException("Alpha counter string has been deemed restricted", CommonReturnCode.INVALID_FORMAT);
                            }
                        }
                    }
                    
                    counterString = Encoding.ASCII.GetString(counter);            // gives us valid 4-character string
                }
            }
            catch (Exception ex)
            {
                string errStr = string.Empty;
                counterString = string.Empty;
                // Because the comparison is on the exact type, an exception derived from
                // CommonException is reported as EXCEPTION rather than with its own code.
                if (ex.GetType() == typeof(CommonException))
                {
                    retCode = (ex as CommonException).returnCode;
                    errStr = "Common exception occurred: " + ex.Message;
                }
                else
                {
                    if (retCode == CommonReturnCode.SUCCESS)
                    {
                        retCode = CommonReturnCode.EXCEPTION;
                    }

                    errStr = "Exception occurred: " + ex.Message + ".";
                }
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }
            finally
            {
                // Runs on both paths, so the out parameter is always assigned: the letters on
                // success, an empty string otherwise.
                outCounterString = counterString;
            }

            return retCode;
        }

        /// <summary>Advances the counter by one; fails once every barrel
        /// has reached 'Z'.</summary>
        public CommonReturnCode IncrementCounter()
        {
            // Reports errors the same way as GetAlphaCounterString: CommonException codes are
            // returned, other exceptions become EXCEPTION, and both are logged.
            CommonReturnCode retCode = CommonReturnCode.SUCCESS;
            int barrel_0 = 0, barrel_1 = 0, barrel_2 = 0, barrel_3 = 0;

            try
            {
                lock (_guard)
                {
                    barrel_0 = (_internalCounter) & 0xFF;
                    barrel_1 = (_internalCounter & 0xFF00) >> 8;
                    barrel_2 = (_internalCounter & 0xFF0000) >> 16;
                    barrel_3 = ((int)(_internalCounter & 0xFF000000) >> 24);

                    if (barrel_0 < 0x41 || barrel_0 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #1 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_1 < 0x41 || barrel_1 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #2 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_2 < 0x41 || barrel_2 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #3 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    if (barrel_3 < 0x41 || barrel_3 > 0x5A)     // valid values: 'A' thru 'Z'
                    {
                        throw new CommonException("Barrel #4 is not within the valid range of 'A' through 'Z' ", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    // Works like an odometer on the last letter: AAAZ becomes AABA and AZZZ
                    // becomes BAAA. Restricted combinations are not skipped here;
                    // GetAlphaCounterString reports them.
                    if (barrel_0 < 0x5A)
                    {
                        barrel_0 += 1;
                    }
                    else if (barrel_1 < 0x5A)     // validate barrel_1
                    {
                        barrel_0 = 0x41;           // wrap around LSB barrel
                        barrel_1 += 1;             // overflow into next barrel
                    }
                    else if (barrel_2 < 0x5A)     // validate barrel_2
                    {
                        barrel_0 = 0x41;           // wrap around LSB barrel
                        barrel_1 = 0x41;           // wrap around middle barrel
                        barrel_2 += 1;             // overflow into next barrel
                    }
                    else if (barrel_3 < 0x5A)     // validate barrel_3
                    {
                        barrel_0 = 0x41;           // wrap around LSB barrel
                        barrel_1 = 0x41;           // wrap around middle barrel
                        barrel_2 = 0x41;           // wrap around next barrel
                        barrel_3 += 1;             // overflow into MSB barrel
                    }
                    else        // all barrels exhausted
                    {
                        // At ZZZZ there is no next value, so INDEX_OUT_OF_RANGE is returned and
                        // the counter keeps ZZZZ.
                        throw new CommonException("Barrel exhausts beyond this point", CommonReturnCode.INDEX_OUT_OF_RANGE);
                    }

                    // The field is written only after every check has passed, so any failure
                    // leaves the previous value in place.
                    _internalCounter = barrel_0;
                    _internalCounter += (barrel_1 << 8);
                    _internalCounter += (barrel_2 << 16);
                    _internalCounter += (barrel_3 << 24);
                }
            }
            catch (Exception ex)
            {
                string errStr = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                {
                    retCode = (ex as CommonException).returnCode;
                    errStr = "Common exception occurred: " + ex.Message;
                }
                else
                {
                    if (retCode == CommonReturnCode.SUCCESS)
                    {
                        retCode = CommonReturnCode.EXCEPTION;
                    }

                    errStr = "Exception occurred: " + ex.Message + ".";
                }
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Fill helpers that write one value into a whole array, into the tail from an offset, or into
    /// an offset-and-length window. They throw instead of logging.
    /// </summary>
    public static class ArrayExtensions
    {
        public static void Fill<T>(this T[] inputArray, T value)
        {
            for (int i = 0; i < inputArray.Length; i++)
            {
                inputArray[i] = value;
            }
        }

        /// <summary>
        /// Only an offset at or beyond the end is checked. A negative offset fails on the first
        /// write with the array's own IndexOutOfRangeException.
        /// </summary>
        public static void Fill<T>(this T[] inputArray, int offset, T value)
        {
            if (offset >= inputArray.Length)
            {
                throw new IndexOutOfRangeException("The supplied offset is greater than the array length");
            }
            for (int i = offset; i < inputArray.Length; i++)
            {
                inputArray[i] = value;
            }
        }

        /// <summary>
        /// All three checks must pass before anything is written. For a 10-element array, offset 7
        /// with length 3 fills indexes 7..9, while length 4 is refused because only 3 slots remain.
        /// On an empty array even offset 0 is refused.
        /// </summary>
        public static void Fill<T>(this T[] inputArray, int offset, int length, T value)
        {
            if (length > inputArray.Length)
            {
                throw new IndexOutOfRangeException("The supplied length is greater than the array length");
            }

            if (offset >= inputArray.Length)
            {
                throw new IndexOutOfRangeException("The supplied offset is greater than the array length");
            }

            if (length > (inputArray.Length - offset))
            {
                throw new IndexOutOfRangeException("The supplied length is greater than the remaining array space");
            }

            for (int i = offset; i < (offset + length); i++)
            {
                inputArray[i] = value;
            }
        }
    }

    public static class ByteArrayExtension
    {
        /// <summary>
        /// Copies the bytes into unmanaged memory, reads them back as a string in the platform's
        /// default character encoding and keeps only the text before the first NUL. A null array or
        /// any other failure is logged and gives an empty string. The unmanaged buffer is freed in
        /// finally on every path.
        /// </summary>
        public static string ToStringAuto(this byte[] bytes)
        {
            string retStr = string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                if (bytes == null)
                {
                    throw new Exception(TaltaRenResources.INVALIDBYTEARRAYARG);
                }
                ptr = Marshal.AllocHGlobal(bytes.Length);
                Marshal.Copy(bytes, 0, ptr, bytes.Length);

                // PtrToStringAuto takes a length in characters, not bytes, so the byte count is
                // divided by Marshal.SystemDefaultCharSize.
                retStr = Marshal.PtrToStringAuto(ptr, bytes.Length / Marshal.SystemDefaultCharSize).Split('\0')[0];
            }
            catch (Exception ex)
            {
                retStr = string.Empty;

                string errStr = "Exception occurred - " + ex.Message + ".";
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }

            return retStr;
        }

        /// <summary>
        /// Reads a pointer-sized integer from the start of the array, in the machine's byte order
        /// as BitConverter reads it. That is 8 bytes in a 64-bit process and 4 in a 32-bit one, and
        /// the array must hold at least that many bytes.
        /// </summary>
        public static IntPtr ToIntPtr(this byte[] bytes)
        {
            return (IntPtr)(IntPtr.Size > sizeof(int) ? BitConverter.ToInt64(bytes, 0) : BitConverter.ToInt32(bytes, 0));
        }

        /// <summary>
        /// Returns srcBytes with every occurrence of remove taken out, repeating until none is
        /// left, so a new match formed by a removal is removed too. Each removal builds a new
        /// array, so the caller's array is never modified, and with no match the same array is
        /// returned. Null arguments throw.
        /// </summary>
        public static byte[] FindAndRemoveAllMatchingSubArrays(this byte[] srcBytes, byte[] remove)
        {
            int last = 0;
            int first = 0;

            if (srcBytes == null)
            {
                throw new Exception("Source byte array is invalid");
            }

            if (remove == null)
            {
                throw new Exception("Removal byte array is invalid");
            }

            int i = 0;
            int k = 0;
            while (i < (srcBytes.Length))
            {
                // k counts how many bytes of remove have matched so far, and first remembers where
                // that match began.
                if ((k < remove.Length) && (srcBytes[i] == remove[k]))
                {
                    if (k == 0)
                    {
                        first = i;
                    }
                    k++;
                }
                else if ((k < remove.Length) && (srcBytes[i] != remove[k]))
                {
                    if (k > 0)
                    {
                        // resume the search one past the start of the partial match
                        i = first;
                    }
                    k = 0;
                    first = 0;
                    last = 0;
                }

                // last is set one past the final matched byte, so first..last-1 covers exactly the
                // occurrence.
                if (k == remove.Length)
                {
                    // Remove the removal sequence
                    i += 1;
                    last = i;

                    // For {1,2,2,3,3} with remove {2,3}, the match at 2..3 gives {1,2,3}.
                    // Rescanning from 0 then finds 1..2 and gives {1}.
                    var temp = new byte[(srcBytes.Length) - (last - first)];
                    Array.Copy(srcBytes, 0, temp, 0, first);
                    Array.Copy(srcBytes, last, temp, first, temp.Length - first);
                    srcBytes = temp;

                    k = 0;
                    // The scan restarts from the beginning because the shorter array can form a
                    // new match across the cut.
                    i = 0;
                    first = 0;
                    last = 0;
                }
                else
                {
                    i++;
                }
            }

            return srcBytes;
        }

        /// <summary>
        /// Returns the array without any byte equal to element, restarting at index 0 after each
        /// removal. With element 5, {5,0,5} becomes {0,5} and then {0}. The same array comes back
        /// when nothing matches.
        /// </summary>
        public static byte[] FindAndRemoveAllMatchingSubElements(this byte[] srcBytes, byte element)
        {
            int last = 0;
            int first = 0;

            if (srcBytes == null)
            {
                throw new Exception("Source byte array is invalid");
            }

            int i = 0;
            while (i < srcBytes.Length)
            {
                if (srcBytes[i] == element)
                {
                    first = i;
                    last = i + 1;

                    var temp = new byte[(srcBytes.Length) - 1];
                    Array.Copy(srcBytes, 0, temp, 0, first);
                    Array.Copy(srcBytes, last, temp, first, temp.Length - first);
                    srcBytes = temp;

                    i = 0;
                    first = 0;
                    last = 0;
                }
                else
                {
                    first = 0;
                    last = 0;
                    i++;
                }
            }

            return srcBytes;
        }

        /// <summary>
        /// Returns the index of the first occurrence of pattern in srcBytes, or -1. A candidate is
        /// any position whose byte equals pattern[0]. The remaining bytes are then compared from
        /// the last one backwards, and the candidate matches only if the comparison reaches index
        /// 0.
        /// </summary>
        public static Int32 ByteArraySearch(this byte[] srcBytes, byte[] pattern)
        {
            if (srcBytes == null)
            {
                throw new Exception("srcBytes argument is invalid");
            }

            if (pattern == null)
            {
                throw new Exception("pattern argument is invalid");
            }

            // The last start position that still leaves room for the whole pattern. A pattern
            // longer than srcBytes makes this zero or negative, so -1 is returned at once.
            int maxLoopCheck = srcBytes.Length - pattern.Length + 1;
            int idx = 0;

            for (int i = 0; i < maxLoopCheck; i++)
            {
                if (srcBytes[i] == pattern[0])      // check for potential match
                {
                    idx = pattern.Length - 1;
                    while ((idx >= 1) && (srcBytes[i + idx] == pattern[idx]))
                    {
                        idx -= 1;
                    }
                    // For srcBytes ABCD and pattern BC, i=1 passes the first-byte test, idx goes
                    // from 1 to 0, and 1 is returned. A one-byte pattern matches as soon as its
                    // byte is found.
                    if (idx == 0)     // we got a match
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Reflection helpers that take a lambda such as () =&gt; obj.Property and read the attributes
    /// on that property, inherited ones included.
    /// </summary>
    class AttributeUtilities
    {
        /// <summary>Returns the property info for the supplied property
        /// lambda expression</summary>
        public static PropertyInfo GetPropertyInfo<T>(
            Expression<Func<T>> propertyLambda)
        {
            PropertyInfo propInfoObj = null;
            try
            {
                // The lambda's body must be a member access; anything else, such as a method call,
                // is logged and gives null.
                MemberExpression me = propertyLambda.Body as MemberExpression;
                if (me == null)
                {
                    throw new System.Exception(
                        String.Format(
                            TaltaRenResources.EXPNOTPROPERROR,
                            propertyLambda.ToString()));
                }

                // A member access to a field rather than a property is also logged and gives null.
                propInfoObj = me.Member as PropertyInfo;
                if (propInfoObj == null)
                {
                    throw new System.Exception(
                        String.Format(TaltaRenResources.EXPREFSFILEDNOTPROPERR,
                        propertyLambda.ToString()));
                }
            }
            catch (Exception ex)
            {
                string errStr = "Exception occurred - " + ex.Message + ".";
                propInfoObj = null;
                var _logger = NLog.LogManager.GetCurrentClassLogger();
                _logger?.Error(errStr);
            }

            return propInfoObj;
        }

        public static object[] GetCustomAttributes<T>(
            Expression<Func<T>> propertyLambda, Type attributeType)
        {
            object[] attribs;
            PropertyInfo propInfoObj = GetPropertyInfo(propertyLambda);

            // A null attributeType returns every attribute on the property. The result is null
            // when the property could not be resolved.
            if (attributeType != null)
            {
                attribs = propInfoObj?.GetCustomAttributes(attributeType, true);
            }
            else
            {
                attribs = propInfoObj?.GetCustomAttributes(true);
            }

            return attribs;     // returns array of matching attribs
        }

        /// <summary>
        /// Returns the single matching attribute, or null when there is none or the property could
        /// not be resolved. The library GetCustomAttribute throws AmbiguousMatchException when more
        /// than one attribute matches.
        /// </summary>
        public static object GetCustomAttribute<T>(
            Expression<Func<T>> propertyLambda, Type attributeType)
        {
            object attrib;
            PropertyInfo propInfoObj = GetPropertyInfo(propertyLambda);

            // "Single" i.e. this returns the exact single attribute
            attrib = propInfoObj?.GetCustomAttribute(attributeType, true);

            return attrib;  // returns exact single attrib
        }

        /// <summary>
        /// Reads the named property from the attribute that GetCustomAttribute finds; no exception
        /// is caught here.
        /// </summary>
        public static object Get<T>(
            Expression<Func<T>> propertyLambda, Type attributeType, string propertyName)
        {
            object attribute = GetCustomAttribute(propertyLambda, attributeType);

            // If no attribute is found, or propertyName does not exist on attributeType, this line
            // throws and the exception reaches the caller, unlike in GetPropertyInfo, which logs.
            return attributeType.GetProperty(propertyName).GetValue(attribute);
        }
    }
}
