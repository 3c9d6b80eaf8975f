/*
 * Maps exact answer-to-reset byte sequences to card descriptions held in a static table. The
 * static constructor builds the logger and the table once, before first use. FindSmartCardDetails
 * scans the table linearly for the first entry whose bytes match exactly. When no entry matches,
 * it builds and returns a fresh record marked Unknown, so callers never receive null.
 */
namespace GARRADEX.CardCAPICSP
{
    using System.Collections.Generic;
    using System.Linq;
    using GARRADEX.ICardServiceProvider;
    using NLog;

    public static class SmartCardATRLookup
    {
        /// <summary>
        /// Assigned in the static constructor before the table, because a failed lookup logs
        /// through it.
        /// </summary>
        private static readonly Logger Logger;
        /// <summary>
        /// Only the reference is readonly. Any caller can change the list or its elements, and a
        /// match hands back the shared element itself, so edits to a result affect later lookups.
        /// </summary>
        public static readonly List<SmartCardDetails> entries;

        public static SmartCardDetails FindSmartCardDetails(byte[] ATR)
        {
            SmartCardDetails smartCardDetails = null;
            try
            {
                foreach (var lookupEntry in entries)
                {
                    // SequenceEqual requires equal length and equal bytes at every index. A
                    // matching prefix, or an ATR with one extra trailing byte, does not match. A
                    // null ATR throws ArgumentNullException.
                    if (ATR.SequenceEqual(lookupEntry.ATR))
                    {
                        smartCardDetails = lookupEntry;
                        break;
                    }
                }
            }
            catch (System.Exception exception)
            {
                // After an exception, such as one from a null ATR or a null table element, control
                // falls through to the Unknown record below.
                Logger.Error("Exception Occurred - " + exception.Message);
            }

            // For example, an 18-byte ATR that equals the first entry except in its last byte
            // matches no entry and receives this record.
            if (smartCardDetails == null)
            {
                Logger.Error("Failed to find Smart Card look up entry.");

                // A new object is built on every miss, so callers do not share it. Its ATR is not
                // set here, cardSeries is -1, and the features report no certificates and an
                // unknown key size.
                smartCardDetails = new SmartCardDetails
                {
                    manufacturer = "Unknown",
                    cardType = "Unknown",
                    cardSeries = -1,
                    cardSeriesDescription = "Unknown",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 0,
                        KeySizes = SmartCardKeySizes.KeySize_Unknown,
                    },
                };
            }
            
            return smartCardDetails;
        }

        /// <summary>
        /// The runtime runs this once, before the first access to any static member.
        /// </summary>
        static SmartCardATRLookup()
        {
            Logger = LogManager.GetCurrentClassLogger();

            // Some entries are recognised by ATR yet carry cardType "Unknown", series -1 and empty
            // features. Apart from manufacturer, those match the miss record, so callers cannot
            // tell a known-but-undescribed card from an unlisted one by those fields. The last
            // entry has an Unknown type but full series and features.
            entries = new List<SmartCardDetails>
            {
                new SmartCardDetails
                {
                    // The table's ATR arrays range from 14 to 22 bytes. The first and fourth
                    // entries are both 18 bytes long and differ only in the thirteenth byte, yet
                    // they map to different records. Matching therefore cannot be loosened to a
                    // prefix or partial compare without changing results.
                    ATR = new byte[]{ 0x3b, 0x7D, 0x94, 0x00, 0x00,
                        0x80, 0x31, 0x80, 0x65, 0xB0, 0x83, 0x01,
                        0x01, 0x90, 0x83, 0x00, 0x90, 0x00 },
                    manufacturer = "Gemalto",
                    cardType = "GemSafeXpresso 16k R3.2",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_1024
                    },
                    cardSeries = 4,
                    cardSeriesDescription = "Series 4 Card"
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0x6A, 0x00, 0xFF, 0x4A, 0x43,
                        0x4F, 0x50, 0x34, 0x31, 0x56, 0x32, 0x32, 0x31 },
                    manufacturer = "Gemalto",
                    cardType = "Gemalto NXP JCOP 41 v2.2.1 72k",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_1024
                    },
                    cardSeries = 6,
                    cardSeriesDescription = "Series 5 or Series 6 Card"
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0x8A, 0x80, 0x01, 0x4A, 0x43,
                        0x4F, 0x50, 0x34, 0x31, 0x56, 0x32, 0x32, 0x31, 0x7F },
                    manufacturer = "Gemalto",
                    cardType = "Gemalto NXP JCOP 41 v2.2.1 72k RFID I/F",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_1024
                    },
                    cardSeries = 6,
                    cardSeriesDescription = "Series 5 or Series 6 Card"
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0x7D, 0x94, 0x00, 0x00, 0x80, 0x31, 0x80, 0x65, 0xB0,
                        0x83, 0x01, 0x02, 0x90, 0x83, 0x00, 0x90, 0x00 },
                    manufacturer = "Gemalto",
                    cardType = "Unknown",
                    cardSeries = -1,
                    cardSeriesDescription = "Unknown",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 0,
                        KeySizes = SmartCardKeySizes.KeySize_Unknown
                    }
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0x7D, 0x96, 0x00, 0x00, 0x80, 0x31, 0x80, 0x65, 0xB0,
                        0x83, 0x11, 0x48, 0xC8, 0x83, 0x00, 0x90, 0x00 },
                    manufacturer = "Gemalto",
                    cardType = "Unknown",
                    cardSeries = -1,
                    cardSeriesDescription = "Unknown",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 0,
                        KeySizes = SmartCardKeySizes.KeySize_Unknown
                    }
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0x6d, 0x00, 0x00, 0x80, 0x31, 0x80, 0x65, 0xb0, 0x83,
                        0x01, 0x01, 0x90, 0x83, 0x00, 0x90, 0x00 },
                    manufacturer = "Gemalto",
                    cardType = "Unknown",
                    cardSeries = -1,
                    cardSeriesDescription = "Unknown",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 0,
                        KeySizes = SmartCardKeySizes.KeySize_Unknown
                    }
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3B, 0xF9, 0x18, 0x00, 0x00, 0x81, 0x31, 0xFE, 0x45, 0x4A,
                        0x43, 0x4F, 0x50, 0x34, 0x31, 0x56, 0x32, 0x32, 0xAF },
                    manufacturer = "Oberthur",
                    cardType = "Oberthur JCOP 41 v2.2.1",
                    cardSeries = 8,
                    cardSeriesDescription = "Series 8 Card",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_2048
                    }
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3B, 0x89, 0x80, 0x01, 0x4A, 0x43, 0x4F, 0x50, 0x34, 0x31,
                        0x56, 0x32, 0x32, 0x4D },
                    manufacturer = "Oberthur",
                    cardType = "Oberthur JCOP 41 v2.2.1 RFID I/F",
                    cardSeries = 8,
                    cardSeriesDescription = "Series 8 Card",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_2048
                    }
                },
                new SmartCardDetails
                {
                    ATR = new byte[]{ 0x3b, 0xed, 0x00, 0x00, 0x81, 0x31, 0x20, 0x43, 0x80, 0x31,
                        0x80, 0x65, 0xb0, 0x83, 0x00, 0x00, 0x00, 0x83, 0x00, 0x90, 0x00, 0x4A },
                    manufacturer = "Oberthur",
                    cardType = "Unknown",
                    cardSeries = 8,
                    cardSeriesDescription = "Series 8 Card",
                    cardFeatures = new SmartCardFeatures
                    {
                        maxCertificates = 4,
                        KeySizes = SmartCardKeySizes.KeySize_2048
                    }
                },
            };
        }
    }
}
