/*
 * Acts as a mutable holder of public fields for the parts of a card's answer-to-reset, with no
 * behaviour beyond constructor defaults.
 */
namespace GARRADEX.CardCAPICSP
{
    using System.Collections.Generic;

    public class SCardATR
    {
        public char[] extra;
        public int extraSz;
        public byte[] historicalBytes;
        public HSDECHISTBYTES historicalBytesContent;
        public int historicalByteSz;
        public SCardAtrMask mask;
        public byte protocolNo;
        public byte T0;
        public byte TAi;
        public List<HSINTFVAL> TAiVec;
        public List<HSINTFVAL> TBiVec;
        public List<HSINTFVAL> TCiVec;
        public byte TCK;
        public byte TDi;
        public List<HSINTFVAL> TDiVec;
        public byte TS;
        public int Y1;
        public byte calculatedChecksum;

        /// <summary>
        /// The four interface-byte lists are not created here and stay null until assigned. Y1 and
        /// the lookup-table field also keep their default values.
        /// </summary>
        public SCardATR()
        {
            mask = default(SCardAtrMask);
            TS = 0;
            T0 = 0;
            TDi = 0;
            TAi = 0;
            // protocolNo starts at 0xFF rather than 0, unlike the other single-byte fields.
            protocolNo = 0xFF;
            TCK = 0;

            historicalBytes = new byte[32];
            // The size fields hold buffer capacity (32), not a count of filled bytes.
            historicalByteSz = historicalBytes.Length;
            System.Array.Clear(historicalBytes, 0, historicalByteSz);

            extra = new char[32];
            extraSz = extra.Length;
            System.Array.Clear(extra, 0, extraSz);
            calculatedChecksum = 0;
        }
    }
}
