using System;

namespace IxvaLia
{
    /// <summary>
    /// Exceptions related to hardware
    /// </summary>
    public class CryptoAPIException : Exception
    {
        protected string _commonMessage = null;
        protected int _value;
        public CryptoAPIException(string message)
        {
            _commonMessage = message;
            _value = 1359;
        }
        public CryptoAPIException(int value)
        {
            _commonMessage = string.Empty;
            _value = value;
        }
        public CryptoAPIException(string message, int value)
        {
            _commonMessage = message;
            _value = value;
        }

        public override string Message
        {
            get
            {
                string message = string.Empty;
                if (!string.IsNullOrEmpty(_commonMessage))
                {
                    message = _commonMessage;
                    bool bHasSpaces = false;
                    for (int i = _commonMessage.Length - 1; i > 0; i--)
                    {
                        if (message[i] == ' ')
                        {
                            bHasSpaces = true;
                            continue;
                        }
                        else if (message[i] == '.')
                            break;
                        else
                        {
                            if (bHasSpaces)//Наш добавленный пробел один, лишние пробелы в конце исходной строки быть. Первый непробельный символ в конце исходной строки не точка. Значит точку ставим сразу после исходной строки
                                message = message.Insert(i + 1, ".");
                            else//Такая ситуация возможна только если последний символ и правда не пробел - так и есть, проверенно
                                message = message.Insert(i + 1, ". ");
                            break;
                        }
                    }
                }
                message += "CryptoAPI Error Code: " + TaltaRen.Utilities.GetLastErrorMessage(_value) + ".";
                return message;
            }
        }
        public int returnCode
        {
            get
            {
                return _value;
            }
        }
    }
}
