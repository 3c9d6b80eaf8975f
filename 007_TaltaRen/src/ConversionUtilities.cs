using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using NLog;

namespace TaltaRen
{
    /// <summary>
    /// This class provides APIs related to the conversion utility
    /// </summary>
    public static class ConversionUtilities
    {
        
        /// <summary>
        /// Converting bool value to byte array
        /// 1. Initialize resultByteArray as null;
        /// 2. Init bResultBytesCount=1;
        /// 3. Convert the input bool value using System.BitConverter class
        ///     resultByteArray = BitConverter.GetBytes(value);
        /// 4. If resultByteArray == null, throw a Common exception with value
        ///     (CommonReturnCode.CONVERSION_FAILURE, TaltaRenResources.BOOLTOBYTECONVERTFAIL)
        /// 5. If bResultBytesCount != resultByteArray.Length)
        ///    - Throw a Common exception with value
        ///       (CommonReturnCode.MISMATCH_SZ_ERR, string.Format(TaltaRenResources.BOOLTOBYTEBUFFERMISMATCH, bResultBytesCount, resultByteArray.Length))
        /// 6. Catch CommonException
        ///     - Log error with what you got in the exception   
        ///     - Set resultByteArray=null
        /// 7. Catch General Exception
        ///     - Log error with what you got in the exception   
        ///     - Set resultByteArray=null
        /// 8. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">Input Value to convert to byteArray</param>
        /// <returns></returns>
        public static byte[] boolToByteArray(bool value)
        {
            byte[] resultByteArray = null;

            int bResultBytesCount = 1;

            try
            {
                resultByteArray = BitConverter.GetBytes(value);

                if (resultByteArray == null)
                    throw new CommonException(TaltaRenResources.BOOLTOBYTECONVERTFAIL,
                        CommonReturnCode.CONVERSION_FAILURE);

                if (bResultBytesCount != resultByteArray.Length)
                {
                    throw new CommonException(string.Format(TaltaRenResources.BOOLTOBYTEBUFFERMISMATCH,
                        bResultBytesCount, resultByteArray.Length),
                        CommonReturnCode.MISMATCH_SZ_ERR);
                }
            }
            catch (CommonException ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Common Exception occurred - " + ex.Message;
                LogManager.GetCurrentClassLogger()?.Error(msg);
                resultByteArray = null;
            }
            catch (Exception ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(msg);
                resultByteArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// Converting byte[] value to bool value
        /// 1. Initialize resultValue=false as default
        /// 2. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.INVALIDBYTEARRAYARG)
        /// 3. If value.Length != 1
        ///    - Throw Common exception with value
        ///       (CommonReturnCode.INVALID_ARG, string.Format(TaltaRenResources.BYTEARRAYLENNOTEQUALTO,1))
        /// 4. resultValue = BitConverter.ToBoolean(value, 0);
        /// 5. Catch Common exception
        ///    - Log error with what you got in the exception   
        ///    - Rethrow the exception.    
        /// 6. Catch General Exception
        ///    - Log error with what you got in the exception   
        ///    - Rethrow the general exception. 
        /// 7. Return resultValue from the function;
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool byteArrayToBool(byte[] value)
        {
            bool resultValue = false; //setting to default value

            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.INVALIDBYTEARRAYARG,
                        CommonReturnCode.INVALID_ARG);

                if (value.Length != 1)
                    throw new CommonException(string.Format(TaltaRenResources.BYTEARRAYLENNOTEQUALTO, 1),
                        CommonReturnCode.INVALID_ARG);

                resultValue = BitConverter.ToBoolean(value, 0);
            }
            catch (CommonException ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Common Exception occurred - " + ex.Message;
                LogManager.GetCurrentClassLogger()?.Error(msg);
                throw ex;
            }
            catch (Exception ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(msg);
                throw ex;
            }

            return resultValue;
        }

        /// <summary>
        /// Converting Int32 value to byte array
        /// 1. Initialize resultByteArray as null;
        /// 2. Convert the input Int32 value using System.BitConverter class
        ///     resultByteArray = BitConverter.GetBytes(value);
        /// 3. If resultByteArray == null, throw a Common exception with value
        ///     (CommonReturnCode.CONVERSION_FAILURE,
        ///      TaltaRenResources.FAILTOCONVERTINT32TOBYTEARRAY)
        /// 4. Catch CommonException
        ///     - Log error with what you got in the exception   
        ///     - Set resultByteArray=null
        /// 5. Catch General Exception
        ///    - Log error with what you got in the exception  
        ///     - Set resultByteArray=null
        /// 6. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">Input Value to convert to byteArray</param>
        /// <returns></returns>
        public static byte[] Int32ToByteArray(int value)
        {
            byte[] resultByteArray = null;
            try
            {
                resultByteArray = BitConverter.GetBytes(value);
                if (resultByteArray == null)
                    throw new CommonException(TaltaRenResources.FAILTOCONVERTINT32TOBYTEARRAY,
                        CommonReturnCode.CONVERSION_FAILURE);
            }
            catch (CommonException ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Common Exception occurred - " + ex.Message;
                LogManager.GetCurrentClassLogger()?.Error(msg);
                resultByteArray = null;
            }
            catch (Exception ex)
            {
                string
                    msg = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(msg);
                resultByteArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// Converting byte[] value to Int32 value
        /// 1. Initialize resultValue=0 as default
        /// 2. If content==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.INVALIDBYTEARRAYARG)
        /// 3. if (content.Length >= 4)
        ///      resultValue = BitConverter.ToInt32(content, 0);
        ///    else
        ///      - Initialize tempbuf to be a new byte[4]
        ///      - Copy content array to tempbuf
        ///        Array.Copy(content, tempbuf, content.Length);
        ///      - resultValue = BitConverter.ToInt32(tempbuf, 0);
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Rethrow the exception.    
        /// 5. Return resultValue from the function;
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static int byteArrayToInt32(byte[] content)
        {
            int resultValue = 0;

            try
            {
                if (content == null)
                    throw new CommonException(TaltaRenResources.INVALIDBYTEARRAYARG,
                        CommonReturnCode.INVALID_ARG);

                if (content.Length >= 4)
                {
                    resultValue = System.BitConverter.ToInt32(content, 0);
                }
                else
                {
                    byte[] tempbuf = new byte[4];
                    Array.Copy(content, tempbuf, content.Length);
                    resultValue = System.BitConverter.ToInt32(tempbuf, 0);
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                throw ex;
            }

            return resultValue;
        }

        /// <summary>
        /// Converting UInt32 value to byte array
        /// 1. Initialize resultByteArray as null;
        /// 2. Convert the input UInt32 value using System.BitConverter class
        ///     resultByteArray = BitConverter.GetBytes(value);
        /// 3. If resultByteArray == null, throw a Common exception with
        ///     TaltaRenResources.FAILTOCONVERTUINT32TOBYTEARRAY
        /// 4. Catch exception
        ///    - Log error with what you got in the exception  
        ///     - Set resultByteArray=null
        /// 5. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">Input Value to convert to byteArray</param>
        /// <returns></returns>
        public static byte[] UInt32ToByteArray(UInt32 value)
        {
            byte[] resultByteArray = null;
            try
            {
                resultByteArray = BitConverter.GetBytes(value);
                if (resultByteArray == null)
                    throw new CommonException(TaltaRenResources.FAILTOCONVERTUINT32TOBYTEARRAY);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// Converting byte[] value to UInt32 value
        /// 1. Initialize resultValue=0 as default
        /// 2. If content==null, throw Common exception
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.INVALIDBYTEARRAYARG)
        /// 3. if (content.Length >= 4)
        ///      resultValue = BitConverter.ToUInt32(content, 0);
        ///    else
        ///      - Initialize tempbuf to be a new byte[4]
        ///      - Copy content array to tempbuf
        ///        Array.Copy(content, tempbuf, content.Length);
        ///      - resultValue = BitConverter.ToUInt32(tempbuf, 0);
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Rethrow the exception.    
        /// 5. Return resultValue from the function;
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static UInt32 byteArrayToUInt32(byte[] content)
        {
            UInt32 resultValue = 0;

            try
            {
                if (content == null)
                    throw new CommonException(TaltaRenResources.INVALIDBYTEARRAYARG,
                        CommonReturnCode.INVALID_ARG);

                if (content.Length >= 4)
                {
                    resultValue = BitConverter.ToUInt32(content, 0);
                }
                else
                {
                    byte[] tempbuf = new byte[4];
                    Array.Copy(content, tempbuf, content.Length);
                    resultValue = BitConverter.ToUInt32(tempbuf, 0);
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                throw ex;
            }

            return resultValue;
        }

        /// <summary>
        /// Converting UTF-8 string value to byte array
        /// 1. Initialize resultByteArray to be null;
        /// 2. if value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.INVALIDINPUTSTRING)
        /// 3. Convert the UTF8 value using System.Text.Encoding.UTF8.GetBytes() class
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultByteArray=null
        /// 5. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">Input Value to convert to byteArray</param>
        /// <returns></returns>
        public static byte[] UTF8StringToByteArray(string value)
        {
            byte[] resultByteArray = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.INVALIDINPUTSTRING,
                        CommonReturnCode.INVALID_ARG);

                resultByteArray = Encoding.UTF8.GetBytes(value);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
            }
            return resultByteArray;
        }

        /// <summary>
        /// Converting UTF8String value to byte[] of specified size with 
        /// specified padding bytes
        /// 1. Initialize resultByteArray as null and inputArray as null
        /// 2. If value == null, throw a Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.STRINGVALUEISNULL)
        /// 3. If outputLength <= 0, throw a Common exception with value
        ///    (CommonReturnCode.INVALID_LEN, TaltaRenResources.OUTPUTARRAYLENINVALID)
        /// 4. Init resultByteArray = new byte[outputLength]
        /// 5. Init padding bytes with all the outputLength bytes to be paddingByte.
        ///    fill other bytes with paddingByte.
        ///    for (int counter = 0; counter < outputLength; counter++)
        ///    {
        ///        resultByteArray[counter] = paddingByte;
        ///    }
        /// 6. convert UTFString to byteArray
        ///     inputArray = UTF8StringToByteArray(value);
        /// 7. If inputArray.Length is greater than output bytes
        ///    Copy array to the specified lenght byte array
        ///      Array.Copy(inputArray, 0, resultByteArray, 
        ///                    0, outputLength);
        /// 8. Else
        ///      Array.Copy(inputArray, 0, resultByteArray,
        ///                   0, inputArray.Length);
        /// 9. Catch exception
        ///   - Log error with what you got in the exception   
        ///   - Set resultByteArray =null and inputArray = null 
        /// 10. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">UTFString to convert</param>
        /// <param name="outputLength">fixed size output byte array</param>
        /// <param name="paddingByte">padding byte which needs to be added</param>
        /// <returns>returns byte array or null</returns>
        public static byte[] UTF8StringToByteArray(string value,
           int outputLength, byte paddingByte)
        {
            byte[] resultByteArray = null;
            byte[] inputArray = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.STRINGVALUEISNULL,
                        CommonReturnCode.INVALID_ARG);

                if (outputLength <= 0)
                    throw new CommonException(TaltaRenResources.OUTPUTARRAYLENINVALID,
                        CommonReturnCode.INVALID_LEN);

                resultByteArray = new byte[outputLength];

                for (int counter = 0; counter < outputLength; counter++)
                {
                    resultByteArray[counter] = paddingByte;
                }

                inputArray = UTF8StringToByteArray(value);
                if (inputArray.Length > outputLength)
                {
                    Array.Copy(inputArray, 0, resultByteArray, 
                        0, outputLength);
                }
                else
                {
                    Array.Copy(inputArray, 0, resultByteArray,
                        0, inputArray.Length);
                }
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
                inputArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// Converting byte[] value to UTF8 string value
        /// 1. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.VALUEARRAYINVALID)
        /// 2. Convert the UTF8 value using System.Text.Encoding.UTF8.GetString() 
        ///    class with start index 0 and value.Length
        /// 3. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 4. Return resultString from the function;
        /// </summary>
        /// <param name="value">
        /// byte array which contains utf8 bytes
        /// </param>
        /// <returns>returns the utf8 string</returns>
        public static string ByteArrayToUTF8String(byte[] value)
        {
            string resultString = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);

                resultString = Encoding.UTF8.
                    GetString(value, 0, value.Length);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }
            return resultString;
        }

        /// <summary>
        /// Converting byte[] value to UTF8 string value and optionaly
        /// trim ending white space characters
        /// 1. Convert the UTF8 value using ByteArrayToUTF8String()
        /// 2. If the result is null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.FAILTOCONVERTBYTEARRAYTOSTRING)
        /// 3. if trimEnd is true
        ///    resultString = resultString.TrimEnd()
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 5. Return resultString from the function;
        /// </summary>
        /// <param name="value">byte array which contains utf8 bytes</param>
        /// <param name="trimEnd">true = trim the result string</param>
        /// <returns>returns the utf8 string</returns>
        public static string ByteArrayToUTF8String(byte[] value, bool trimEnd)
        {
            string resultString = null;
            try
            {
                resultString =
                    ByteArrayToUTF8String(value);

                if (resultString == null)
                    throw new CommonException(TaltaRenResources.FAILTOCONVERTBYTEARRAYTOSTRING,
                        CommonReturnCode.INVALID_ARG);

                if (trimEnd) //Trim the result if requested
                {
                    resultString = resultString.TrimEnd();
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }
            return resultString;
        }

        /// <summary>
        /// Converting a part of a UTF8 byte array to a string value
        /// 1. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.VALUEARRAYINVALID)
        /// 2. if (index > value.Length - 1)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.INDEX_OUT_OF_RANGE, 
        ///           TaltaRenResources.STARTINDEXGREATERTHANLENGTH)
        /// 3. if (count > value.Length)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.COUNT_GREATER_THAN_SIZE, 
        ///           TaltaRenResources.BYTECOUNTGREATERTHANARRAYLEN)
        /// 4. if (count > value.Length - index)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.CONTAINMENT_OVERRUN,TaltaRenResources.BYTECOUNTANDOFFSETOVERRUN)
        /// 5. Convert  the string dat value using System.Text.Encoding.UTF8.GetString() 
        ///    class with start index and  the number of bytes to convert count
        /// 6. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 7. Return resultString from the function;
        /// </summary>
        /// <param name="value">                A byte array containing the bytes to decode.</param>
        /// <param name="index">                The first index to decode.</param>
        /// <param name="count">                The number of bytes to decode.</param>
        /// <returns>returns the converted String from the array</returns>
        public static string ByteArrayToUTF8String(byte[] value, int index, int count)
        {
            string resultString = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (index > value.Length - 1)
                    throw new CommonException(TaltaRenResources.STARTINDEXGREATERTHANLENGTH,
                        CommonReturnCode.INDEX_OUT_OF_RANGE);

                if (count > value.Length)
                    throw new CommonException(TaltaRenResources.BYTECOUNTGREATERTHANARRAYLEN,
                        CommonReturnCode.COUNT_GREATER_THAN_SIZE);

                if (count > value.Length - index)
                    throw new CommonException(TaltaRenResources.BYTECOUNTANDOFFSETOVERRUN,
                        CommonReturnCode.CONTAINMENT_OVERRUN);

                resultString = Encoding.UTF8.
                    GetString(value, index, count);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }

            return resultString;
        }

        /// <summary>
        /// Converting string value to ASCII byte array
        /// 1. Initialize resultByteArray to be null;
        /// 2. if value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.STRINGVALUEISNULL)
        /// 3. Convert the string value using System.Text.Encoding.ASCII.GetBytes() class
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultByteArray=null
        /// 5. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">Input Value to convert to byteArray</param>
        /// <returns></returns>
        public static byte[] UTF8StringToASCIIByteArray(string value)
        {
            byte[] resultByteArray = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.STRINGVALUEISNULL, CommonReturnCode.INVALID_ARG);

                resultByteArray = Encoding.ASCII.GetBytes(value);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
            }
            return resultByteArray;
        }

        /// <summary>
        /// Converting String value to ASCII byte[] of specified size with 
        /// specified padding bytes
        /// 1. Initialize resultByteArray as null and inputArray as null
        /// 2. If value == null, throw a Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.STRINGVALUEISNULL)
        /// 3. If outputLength <= 0, throw a Common exception with value
        ///    (CommonReturnCode.INVALID_LEN, TaltaRenResources.OUTPUTARRAYLENINVALID)
        /// 4. Init resultByteArray = new byte[outputLength]
        /// 5. Init padding bytes with all the outputLength bytes to be paddingByte.
        ///    fill other bytes with paddingByte.
        ///    for (int counter = 0; counter < outputLength; counter++)
        ///    {
        ///        resultByteArray[counter] = paddingByte;
        ///    }
        /// 6. convert string to ASCII byteArray
        ///     inputArray = UTF8StringToASCIIByteArray(value);
        /// 7. If inputArray.Length is greater than output bytes
        ///    Copy array to the specified lenght byte array
        ///      Array.Copy(inputArray, 0, resultByteArray, 
        ///                    0, outputLength);
        /// 8. Else
        ///      Array.Copy(inputArray, 0, resultByteArray,
        ///                   0, inputArray.Length);
        /// 9. Catch exception
        ///   - Log error with what you got in the exception   
        ///   - Set resultByteArray =null and inputArray = null 
        /// 10. Return resultByteArray from the function;
        /// </summary>
        /// <param name="value">UTFString to convert</param>
        /// <param name="outputLength">fixed size output byte array</param>
        /// <param name="paddingByte">padding byte which needs to be added</param>
        /// <returns>returns byte array or null</returns>
        public static byte[] UTF8StringToASCIIByteArray(string value,
           int outputLength, byte paddingByte)
        {
            byte[] resultByteArray = null;
            byte[] inputArray = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.STRINGVALUEISNULL, CommonReturnCode.INVALID_ARG);

                if (outputLength <= 0)
                    throw new CommonException(TaltaRenResources.OUTPUTARRAYLENINVALID,
                        CommonReturnCode.INVALID_LEN);

                resultByteArray = new byte[outputLength];

                for (int counter = 0; counter < outputLength; counter++)
                {
                    resultByteArray[counter] = paddingByte;
                }

                inputArray = UTF8StringToASCIIByteArray(value);
                if (inputArray.Length > outputLength)
                {
                    Array.Copy(inputArray, 0, resultByteArray,
                        0, outputLength);
                }
                else
                {
                    Array.Copy(inputArray, 0, resultByteArray,
                        0, inputArray.Length);
                }
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
                inputArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// Converting ASCII byte[] value to string value
        /// 1. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.VALUEARRAYINVALID)
        /// 2. Convert the value using System.Text.Encoding.ASCII.GetString() class
        ///    with start index 0 and value.Length
        /// 3. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 4. Return resultString from the function;
        /// </summary>
        /// <param name="value">
        /// byte array which contains ascii bytes
        /// </param>
        /// <returns>returns the string</returns>
        public static string ASCIIByteArrayToUTF8String(byte[] value)
        {
            string resultString = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);

                resultString = Encoding.ASCII.
                    GetString(value, 0, value.Length);
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }
            return resultString;
        }

        /// <summary>
        /// Converting ASCII byte[] value to string value and optionaly
        /// trim ending white space characters
        /// 1. Convert the value using ASCIIByteArrayToUTF8String()
        /// 2. If the result is null, throw Common exception with value
        ///    (CommonReturnCode.INTERNAL_ERR,TaltaRenResources.FAILTOCONVERTBYTEARRAYTOSTRING)
        /// 3. if trimEnd is true
        ///    resultString = resultString.TrimEnd()
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 5. Return resultString from the function;
        /// </summary>
        /// <param name="value">byte array which contains ascii bytes</param>
        /// <param name="trimEnd">true = trim the result string</param>
        /// <returns>returns the string</returns>
        public static string ASCIIByteArrayToUTF8String(byte[] value, bool trimEnd)
        {
            string resultString = null;
            try
            {
                resultString =
                    ASCIIByteArrayToUTF8String(value);

                if (resultString == null)
                    throw new CommonException(TaltaRenResources.FAILTOCONVERTBYTEARRAYTOSTRING,
                        CommonReturnCode.INTERNAL_ERR);

                if (trimEnd)
                {
                    resultString = resultString.TrimEnd();
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }
            return resultString;
        }

        /// <summary>
        /// Converting a part of an ASCII byte array to a string value
        /// 1. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.VALUEARRAYINVALID)
        /// 2. if (index > value.Length - 1)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.INDEX_OUT_OF_RANGE, 
        ///           TaltaRenResources.STARTINDEXGREATERTHANLENGTH)
        /// 3. if (count > value.Length)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.COUNT_GREATER_THAN_SIZE, 
        ///           TaltaRenResources.BYTECOUNTGREATERTHANARRAYLEN)
        /// 4. if (count > value.Length - index)
        ///    - Throw Common exception with value
        ///     (CommonReturnCode.CONTAINMENT_OVERRUN,TaltaRenResources.BYTECOUNTANDOFFSETOVERRUN)
        /// 5. Convert  the string dat value using System.Text.Encoding.ASCII.GetString() 
        ///    class with start index and  the number of bytes to convert count
        /// 6. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultString=null
        /// 7. Return resultString from the function;
        /// </summary>
        /// <param name="value">                A byte array containing the bytes to decode.</param>
        /// <param name="index">                The first index to decode.</param>
        /// <param name="count">                The number of bytes to decode.</param>
        /// <returns>returns the converted String from the array</returns>
        public static string ASCIIByteArrayToUTF8String(byte[] value, int index, int count)
        {
            string resultString = null;
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (index > value.Length - 1)
                    throw new CommonException(TaltaRenResources.STARTINDEXGREATERTHANLENGTH,
                        CommonReturnCode.INDEX_OUT_OF_RANGE);

                if (count > value.Length)
                    throw new CommonException(TaltaRenResources.BYTECOUNTGREATERTHANARRAYLEN,
                        CommonReturnCode.COUNT_GREATER_THAN_SIZE);

                if (count > value.Length - index)
                    throw new CommonException(TaltaRenResources.BYTECOUNTANDOFFSETOVERRUN,
                        CommonReturnCode.CONTAINMENT_OVERRUN);

                resultString = Encoding.ASCII.
                    GetString(value, index, count);
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = null;
            }

            return resultString;
        }

        /// <summary>
        /// Converting byte[] value to a list of Unicode string values
        /// 1. If value==null, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG,TaltaRenResources.VALUEARRAYINVALID)
        /// 2. if size of the array is 0
        ///    - Throw Common exception with value
        ///        (CommonReturnCode.INVALID_LEN,TaltaRenResources.VALUEARRAYSZISZERO)
        /// 3. Iterate through the value in steps of two bytes
        ///    a. find end of string. end of string is two NULLS in sucession
        ///    b. extract the bytes thru the end of string indicated by 2 null bytes
        ///       Encoding.Unicode.GetString(bytes, start, (end - start)) converts them to unicode
        ///    c. add the unicode string to the list
        ///    d. advance the starting byte past the 2 null bytes
        /// 4. Return resultStringList from the function;
        /// </summary>
        /// <param name="value">
        /// byte array which contains unicode bytes
        /// </param>
        /// <returns>returns the unicode string list</returns>
        public static List<string> ASCIIByteArrayToArrayOfUnicodeStrings(byte[] value)
        {
            int start = 0;
            int end = 0;
            string resultString = null;
            List<string> resultStringList = null;

            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (value.Length == 0)
                    throw new CommonException(TaltaRenResources.VALUEARRAYSZISZERO,
                        CommonReturnCode.INVALID_LEN);

                // Advance through the char array
                while (start < value.Length)
                {
                    end = start;

                    // Find end of C style string
                    if (end+1 >= value.Length || (value[end] == 0 && value[end + 1] == 0))
                        break;

                    while (end + 1 < value.Length &&
                            (value[end] != 0 ||
                            value[end + 1] != 0))
                        end += 2;

                    if (end + 1 >= value.Length)
                        break;

                    // convert to string
                    resultString = Encoding.Unicode.GetString(value, start,
                        (end - start));

                    start = end + 2;  // for double nulls.

                    // add to list
                    if (resultStringList == null)
                        resultStringList = new List<string>();

                    resultStringList.Add(resultString);
                }
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                if (resultStringList != null)
                    resultStringList.Clear();
            }

            return resultStringList;
        }

        /// <summary>
        /// Converting UTC Time string to DateTime value
        /// 1. Initialize resultDateTime to null;
        /// 2. if utcTime is null or empty, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.INVALIDINPUTSTRING)
        /// 3. UTC time string is of format YYYYMMDDHHMMSSmm
        /// 4. Check if the input string length is 16, otherwise throw Common exception with value
        ///    (CommonReturnCode.INVALID_LEN, string.Format(TaltaRenResources.STRINGLENNOTEQUALTO, 16))
        /// 5. extract year, month, days, hours, minute, second, milli sec
        ///    from string
        ///    int year = Int32.Parse(utcTime.Substring(0, 4));
        ///    int month = Int32.Parse(utcTime.Substring(4, 2));
        ///    int day = Int32.Parse(utcTime.Substring(6, 2));
        ///    int hour = Int32.Parse(utcTime.Substring(8, 2));
        ///    int minute = Int32.Parse(utcTime.Substring(10, 2));
        ///    int second = Int32.Parse(utcTime.Substring(12, 2));
        ///    int milliSecond = Int32.Parse(utcTime.Substring(14, 2));
        /// 6. Create a utcDateTime object using
        ///    DateTime(int year, int month, int day, int hour, int minute, 
        ///    int second, int millisecond, DateTimeKind.Utc)
        ///    constructor seeding it with the values extracted from incoming
        ///    time string
        /// 7. Catch exception
        ///    - Log error with what you got in the exception   
        ///    - Set resultDateTime=null
        /// 8. Return resultDateTime from the function;
        /// </summary>
        /// <param name="utcTime"></param>
        /// <returns></returns>
        public static DateTime? UtcTimeStringToDateTime(string utcTime)
        {
            DateTime? resultDateTime = null;
            try
            {
                if (String.IsNullOrEmpty(utcTime))
                    throw new CommonException(TaltaRenResources.INVALIDINPUTSTRING,
                        CommonReturnCode.INVALID_ARG);

                if (utcTime.Length == 16)
                {
                    int year = Int32.Parse(utcTime.Substring(0, 4));
                    int month = Int32.Parse(utcTime.Substring(4, 2));
                    int day = Int32.Parse(utcTime.Substring(6, 2));
                    int hour = Int32.Parse(utcTime.Substring(8, 2));
                    int minute = Int32.Parse(utcTime.Substring(10, 2));
                    int second = Int32.Parse(utcTime.Substring(12, 2));
                    int milliSecond = Int32.Parse(utcTime.Substring(14, 2));

                    resultDateTime = new DateTime(year, month, day, hour, minute,
                        second, milliSecond, DateTimeKind.Utc);
                }
                else
                {
                    throw new CommonException(string.Format(TaltaRenResources.STRINGLENNOTEQUALTO, 16), CommonReturnCode.INVALID_LEN);
                }
            }
            catch (Exception ex)
            {
                string errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultDateTime = null;
            }

            return resultDateTime;
        }

        /// <summary>
        /// Converts an integer into a binary string representation.
        /// 1. Base case of short-circuit recursion occurs when 
        /// size remaining equals 1 bit
        /// 2. Recursive call to subordinate bits until lowest order 
        /// is encountered for recursion
        /// 3. LSB translated to a character pushed onto the 
        /// concatenation frame
        /// </summary>
        /// <param name="value">An integer to convert to string.</param>
        /// <param name="bitSize">
        /// Field width primarily used for recursive call.</param>
        /// <returns>String</returns>
        public static string IntegerToBinaryString(int value, int bitSize)
        {
            try
            {
                return (bitSize > 1 ?
                    IntegerToBinaryString(value >> 1, bitSize - 1) : null) +
                    "01"[value & 1];
            }
            catch (Exception ex)
            {
                string errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
            }

            return string.Empty;
        }

        /// <summary>
        /// Converting byte array to Hex String value
        /// 1. If value == null
        ///    Throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.VALUEARRAYINVALID)
        /// 2. Convert the input byte array using System.BitConverter class
        /// 3. In the returned string replace the '-' with the given seperator string
        /// 4. Catch exception
        ///    - Log error with what you got in the exception   
        /// 5. Return string.Empty from the function;
        /// </summary>
        /// <param name="value">Input byte array to convert to hex string</param>
        /// <param name="seperator">
        /// seperator to be inserted between two characters in the hex string
        /// </param>
        /// <returns>hex string</returns>
        public static string ByteArrayToHexString(byte[] value, 
                                string seperator = "")
        {
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);
                return BitConverter.ToString(value).Replace("-", seperator);
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
            }

            return string.Empty;
        }

        /// <summary>
        /// Converting Hex String value to byte array
        /// 1. if hex == null
        ///    Throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.INVALIDINPUTSTRING)
        /// 2. remove all blank spaces and tabs.
        ///    hex = hex.Replace(" ", "");
        ///    hex = hex.Replace("\t", "");
        /// 3. Check if the input string length is more than zero
        ///    int NumberChars = hex.Length()
        ///    if NumberCahrs <= 0
        ///       Throw Common exception with value
        ///       (CommonReturnCode.INVALID_LEN, TaltaRenResources.INVALIDNOCHARS)
        /// 4. Convert the input hex string numbers to bytes
        ///    Allocate enough bytes for the conversion
        ///       byte[] bytes = new byte[NumberChars / 2];
        ///    convert NumberChars/2 times 2 bytes at a time to bytes
        ///       substr two bytes from hex string, convert it to hex and put it in bytes array
        ///          bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        /// 5. Catch exception
        ///    - Log error with what you got in the exception   
        /// 6. Return null from the function;
        /// </summary>
        /// <param name="hex">Input Hex String value to convert to byteArray
        /// </param>
        /// <returns>converted byte array</returns>
        public static byte[] HexStringToByteArray(string hex)
        {
            try
            {
                if (hex == null)
                    throw new CommonException(TaltaRenResources.INVALIDINPUTSTRING,
                        CommonReturnCode.INVALID_ARG);
                //remove the blanks and tabs 
                hex = hex.Replace(" ", "");
                hex = hex.Replace("\t", "");
                int NumberChars = hex.Length;
                if (NumberChars <= 0)
                    throw new CommonException(TaltaRenResources.INVALIDNOCHARS,
                        CommonReturnCode.INVALID_LEN);

                byte[] bytes = new byte[NumberChars / 2];
                for (int i = 0; i < NumberChars; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
                }
                return bytes;
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
            }

            return null;
        }

        /// <summary>
        /// Converting byte array to Base64 String value
        /// 1. If value == null
        ///    Throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.VALUEARRAYINVALID)
        /// 2. Convert the input byte array using System.Convert class
        ///    resultString=Convert.ToBase64String(value);
        /// 3. Catch exception
        ///    - Log error with what you got in the exception   
        /// 4. Return null from the function;
        /// </summary>
        /// <param name="value">Input byte array to convert to Base64 string</param>
        /// <returns>Base64 string</returns>
        public static string ByteArrayToBase64String(byte[] value)
        {
            try
            {
                if (value == null)
                    throw new CommonException(TaltaRenResources.VALUEARRAYINVALID,
                        CommonReturnCode.INVALID_ARG);
                return Convert.ToBase64String(value);
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
            }

            return null;
        }

        /// <summary>
        /// Converting base64 encoded string to  bytes 
        /// 1. If value is null or empty, throw Common exception with value
        ///    (CommonReturnCode.INVALID_ARG, TaltaRenResources.INVALIDINPUTSTRING)
        /// 2. do a base64 to bytes conversion
        ///     System.Convert.FromBase64String(value);
        /// 3. Catch exception
        ///     - Log error with what you got in the exception   
        /// 4. Return null from the function on failure;
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <returns>converted bytes</returns>
        public static byte[] Base64StringToBytes(string value)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                    throw new CommonException(TaltaRenResources.INVALIDINPUTSTRING,
                        CommonReturnCode.INVALID_ARG);

                return Convert.FromBase64String(value);
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
            }
            return null;
        }

        /// <summary>
        /// This method converts an IntPtr to a byte array
        /// 1. Initialize resultByteArray as null
        /// 2. If ptr is invalid return error
        /// 3. If size is less than zero return failure
        /// 4. Convert IntPtr to byte array
        ///    using Marshal.Copy(...)
        ///    Marshal.Copy(ptr, resultByteArray, 0, size)
        /// 5. Catch exception
        ///     - Log error with what you got in the exception   
        ///     - Set resultByteArray=null.
        /// 6. Return resultByteArray from the function;
        /// </summary>
        /// <param name="ptr">input ptr to be converted to byte array</param>
        /// <param name="size">size of the array to be converted</param>
        /// <returns></returns>
        public static byte[] IntPtrToByteArray(IntPtr ptr, int size)
        {
            byte[] resultByteArray = null;
            try
            {
                if (ptr == IntPtr.Zero)
                    throw new CommonException(TaltaRenResources.INTPTRINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (size < 0)
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO,
                        CommonReturnCode.INVALID_SIZE);

                resultByteArray = new byte[size];

                //call the marshaller to convert from IntPtr to byte arrary
                Marshal.Copy(ptr, resultByteArray, 0, size);
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultByteArray = null;
            }

            return resultByteArray;
        }

        /// <summary>
        /// This method converts an IntPtr to a string
        /// 1. Initialize in error case the resulting string to empty
        /// 2. If ptr is invalid return error
        /// 3. while ((cNextChar = Marshal.ReadByte(ptr)) != 0) keep reading until zero
        /// 4. otherwise add next char to the list of bytes
        /// 5. Decode the collected bytes as an ASCII string
        /// 6. catch exception
        /// 7. Return String value from the function;
        /// </summary>
        /// <param name="ptr">ptr to the string</param>
        /// <returns>returns the new string or empty.</returns>
        public static string IntPtrToString(IntPtr ptr)
        {
            byte cNextChar = 0;
            List<byte> bytes = null;
            string resultString = string.Empty;

            try
            {
                if (ptr == IntPtr.Zero)
                    throw new CommonException(TaltaRenResources.INTPTRINVALID,
                        CommonReturnCode.INVALID_ARG);

                while ((cNextChar = Marshal.ReadByte(ptr)) != 0)
                {  
                    if (bytes == null)
                        bytes = new List<byte>();
                    bytes.Add(cNextChar);
                    ptr = IntPtr.Add(ptr, 1);
                }

                if (bytes != null)
                {
                    byte[] stringBytes = bytes.ToArray();
                    //get the string from the ascii bytes
                    resultString = Encoding.ASCII.GetString(stringBytes, 0,
                        stringBytes.Length);
                }
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = string.Empty;
            }

            return resultString;
        }

        /// <summary>
        /// This method converts an IntPtr to a string
        ///
        /// Convert IntPtr to ascii string
        /// 1. If ptr is invalid return error
        /// 2. If size is less than zero return failure
        /// 3. Convert pointer to byte array
        /// 4. Check for a condition when byte array is invalid and output byte array
        ///    could not be allocated.
        /// 5. Convert the resulting ascii bytes into a string
        /// 6. catch exception
        /// 7. Return resultString from the function;
        /// </summary>
        /// <param name="ptr">ptr to the string</param>
        /// <param name="size">number of bytes to read from the pointer</param>
        /// <returns>returns the new string or empty.</returns>
        public static string IntPtrToString(IntPtr ptr, int size)
        {
           string resultString = string.Empty;
           byte[] ptrToByteArray = null;
            try
            {
                if (ptr == IntPtr.Zero)
                    throw new CommonException(TaltaRenResources.INTPTRINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (size < 0)
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO,
                        CommonReturnCode.INVALID_SIZE);

                ptrToByteArray = IntPtrToByteArray(ptr, size);

                if (ptrToByteArray != null)
                {             
                    resultString = 
                        ASCIIByteArrayToUTF8String(ptrToByteArray);
                }
                else
                    resultString = string.Empty;
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = string.Empty;
            }

            return resultString;
        }

        /// <summary>
        /// This method converts an IntPtr to a string
        ///
        /// Convert IntPtr to ascii string
        /// 1. If ptr is invalid return error
        /// 2. If size is less than zero return failure
        /// 3. Convert pointer to byte array
        /// 4. Check for a condition when byte array is invalid and output byte array
        ///    could not be allocated.
        /// 5. Convert the resulting ascii bytes into a string
        /// 6. Optionally trim the result of padding spaces
        /// 7. catch exception
        /// 8. Return resultString from the function;
        /// </summary>
        /// <param name="ptr">ptr to the string</param>
        /// <returns>returns the new string or empty.</returns>
        public static string IntPtrToString(IntPtr ptr, int size, bool trimEnd)
        {
            string resultString = string.Empty;
            byte[] ptrToByteArray = null;

            try
            {
                if (ptr == IntPtr.Zero)
                    throw new CommonException(TaltaRenResources.INTPTRINVALID,
                        CommonReturnCode.INVALID_ARG);

                if (size < 0)
                    throw new CommonException(TaltaRenResources.SIZELESSTHANOREQUALZERO,
                        CommonReturnCode.INVALID_SIZE);

                ptrToByteArray = IntPtrToByteArray(ptr, size);

                if (ptrToByteArray != null)
                {
                    resultString = 
                        ASCIIByteArrayToUTF8String(ptrToByteArray, trimEnd);
                }
                else
                    resultString = string.Empty;
            }
            catch (Exception ex)
            {
                string
                    errorMsg = string.Empty;
                if (ex.GetType() == typeof(CommonException))
                    errorMsg = "Common Exception occurred - " + ex.Message;
                else
                    errorMsg = "Exception occurred - " + ex.Message + ".";
                LogManager.GetCurrentClassLogger()?.Error(errorMsg);
                resultString = string.Empty;
            }

            return resultString;
        }

        /// <summary>
        /// This method converts the string value of an Enum to an IntPtr pointer
        /// To use this in APIs which accepts IntPtr values for STRING TYPE classification
        /// </summary>
        /// <param name="enumeration">enum value</param>
        /// <returns></returns>
        public static IntPtr EnumStringValueToIntPtr(Enum enumeration)
        {
            IntPtr resultPtr = IntPtr.Zero;
            try
            {
                resultPtr = Marshal.StringToHGlobalAnsi(enumeration.ToStringValue());
            }
            catch (Exception ex)
            {
                resultPtr = IntPtr.Zero;
                Console.WriteLine("Exception occurred - " + ex.Message + ".");
            }

            return resultPtr;
        }
    }
}
