using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using GARRADEX.ICardServiceProvider;
using NLog;

namespace Core.CertificateHandlers
{
    /// <summary>
    /// Reads the certificate of one inserted card through its provider. The card may still be
    /// busy just after insertion, so reading is tried again for up to the given number of seconds.
    /// The certificate read is kept: a later LoadCertificate returns it at once (LoadCertificate(0)
    /// returns only what was read already), and ReloadCertificate reads it again.
    /// </summary>
    public class CertificateLoader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private const int RetryIntervalInMilliseconds = 100;
        private volatile X509Certificate2 _certificate;

        public CertificateLoader(ICertificateProvider certificateProvider)
        {
            CertificateProvider = certificateProvider;
        }

        public ICertificateProvider CertificateProvider { get; }

        public X509Certificate2 LoadCertificate(int seconds)
        {
            var elapsed = Stopwatch.StartNew();
            while (_certificate == null && elapsed.Elapsed.TotalSeconds < seconds)
            {
                if (CertificateProvider.LoadCertificate())
                {
                    _certificate = CertificateProvider.Get();
                }
                else
                {
                    Thread.Sleep(RetryIntervalInMilliseconds);
                }
            }

            if (_certificate == null && seconds > 0)
            {
                Logger.Warn("CertificateLoader - no certificate read from reader {0} in {1} seconds.", CertificateProvider.CardReaderName, seconds);
            }

            return _certificate;
        }

        public X509Certificate2 ReloadCertificate(int seconds)
        {
            _certificate = null;
            return LoadCertificate(seconds);
        }
    }
}
