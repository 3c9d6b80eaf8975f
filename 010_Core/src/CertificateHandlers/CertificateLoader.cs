using System.Security.Cryptography.X509Certificates;
using System.Threading;
using GARRADEX.ICardServiceProvider;
using NLog;

namespace Core.CertificateHandlers
{
    /// <summary>
    /// Reads the certificate of one inserted card through its provider. The card may still be
    /// busy just after insertion, so a read is tried up to the given number of times, a tenth of
    /// a second apart. The certificate read is kept; ReloadCertificate reads it again.
    /// </summary>
    public class CertificateLoader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const int RetryIntervalInMilliseconds = 100;
        private readonly object _guard = new object();
        private X509Certificate2 _certificate;

        public CertificateLoader(ICertificateProvider certificateProvider)
        {
            CertificateProvider = certificateProvider;
        }

        public ICertificateProvider CertificateProvider { get; }

        public X509Certificate2 LoadCertificate(int tries)
        {
            lock (_guard)
            {
                for (var attempt = 1; _certificate == null && attempt <= tries; attempt++)
                {
                    if (CertificateProvider.LoadCertificate())
                    {
                        _certificate = CertificateProvider.Get();
                    }
                    else if (attempt < tries)
                    {
                        Thread.Sleep(RetryIntervalInMilliseconds);
                    }
                }

                if (_certificate == null)
                {
                    Logger.Warn("CertificateLoader - no certificate read from reader {0} after {1} tries.", CertificateProvider.CardReaderName, tries);
                }

                return _certificate;
            }
        }

        public X509Certificate2 ReloadCertificate(int tries)
        {
            lock (_guard)
            {
                _certificate = null;
                return LoadCertificate(tries);
            }
        }
    }
}
