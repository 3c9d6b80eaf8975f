using System.Collections.Generic;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Keeps the connected, supported card readers and watches each for a card going in and out.
    /// </summary>
    public interface ICardReaderListener
    {
        /// <summary>
        /// The readers being watched.
        /// </summary>
        List<SmartCardReader> Readers { get; }

        /// <summary>
        /// Names of the connected, supported readers, as the reader detection last found them.
        /// </summary>
        List<string> ConnectedReaderNames { get; }

        bool IsListening { get; }

        void Listen();

        void RemoveDevicesNoLongerConnected();

        void AddNewCardReaders();
    }
}
