/*
 * An exception that carries one SCBCPKCS7ReturnCode next to an optional text. Its Message property
 * builds the final text on demand: it closes the text with a full stop, then appends the code in
 * hex and its ToStringValue text.
 */
using TaltaRen;
using System;
using System.Runtime.CompilerServices;

namespace JALMENIA
{
    /// <summary>
    /// Custom exception message
    /// </summary>
    public class SCBCPKCS7Exception : Exception
    {
        /// <summary>
        /// Both fields are set only by the constructors. A text-only exception starts with
        /// UNSUPPORTED_RETURN_CODE, and a code-only exception starts with an empty text.
        /// </summary>
        protected string _message;
        protected SCBCPKCS7ReturnCode _value;

        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="message"></param>
        public SCBCPKCS7Exception(string message)
        {
            this._message = message;
            this._value = SCBCPKCS7ReturnCode.UNSUPPORTED_RETURN_CODE;
        }
        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="value"></param>
        public SCBCPKCS7Exception(SCBCPKCS7ReturnCode value)
        {
            this._message = string.Empty;
            this._value = value;
        }
        /// <summary>
        /// Object constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="value"></param>
        public SCBCPKCS7Exception(string message, SCBCPKCS7ReturnCode value)
        {
            this._message = message;
            this._value = value;
        }

        /// <summary>
        /// Reads the text and code afresh on every call. The result does not depend on the text
        /// passed to the base Exception, because none is passed.
        /// </summary>
        public override string Message
        {
            get
            {
                string tempMessage = string.Empty;
                SCBCPKCS7ReturnCode tempValue = this._value;

                if (string.IsNullOrEmpty(this._message) == false)
                {
                    tempMessage = this._message;
                    bool isSpace = false;

                    // Scans backward from the last character, skipping spaces, down to index 1, so
                    // index 0 is never checked. Example: "Failed" becomes "Failed. " and "Failed
                    // " becomes "Failed.  ". A text already ending in "." is left as it is.
                    for (int i = this._message.Length - 1; i > 0; --i)
                    {
                        if (tempMessage[i] == ' ')
                        {
                            isSpace = true;
                        }
                        else
                        {
                            if (tempMessage[i] == '.')
                            {
                                break;
                            }
                            else
                            {
                                if (isSpace == true)
                                {
                                    tempMessage = tempMessage.Insert(i + 1, ".");
                                }
                                else
                                {
                                    tempMessage = tempMessage.Insert(i + 1, ". ");
                                }
                                break;
                            }
                        }
                    }
                }

                // Negative codes are flipped to their absolute value before the range check.
                if ((int)tempValue < 0)
                {
                    tempValue = (SCBCPKCS7ReturnCode)Math.Abs((int)tempValue);
                }

                // Codes 0 to 20 use their own text. Example: code 22 falls through and gives
                // "(0x00000016)" with the unsupported-code text.
                if ((int)tempValue <= (int)SCBCPKCS7ReturnCode.RETURN_CODE_NOT_SET)
                {
                    tempMessage += "SCBCPKCS#7 Error Code: (0x" + ((int)tempValue).ToString("X8") + ") " + tempValue.ToStringValue() + ".";
                }
                else
                {
                    tempMessage += "SCBCPKCS#7 Error Code: (0x" + ((int)tempValue).ToString("X8") + ") " + SCBCPKCS7ReturnCode.UNSUPPORTED_RETURN_CODE.ToStringValue() + ".";
                }

                return (tempMessage);
            }
        }


        public SCBCPKCS7ReturnCode ReturnCode
        {
            get
            {
                return (this._value);
            }
        }


    }
}
