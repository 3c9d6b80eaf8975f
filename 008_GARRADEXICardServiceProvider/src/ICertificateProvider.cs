/*
 * Contract for a certificate source tied to a named card reader, equatable so that providers can
 * be compared. Callers may set the disabled flag, the presence flag and the card details. Methods
 * that take a PIN receive it as a SecureString. Get returns the certificate as an
 * X509Certificate2.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace GARRADEX.ICardServiceProvider
{
    public interface ICertificateProvider : IEquatable<ICertificateProvider>
    {
        string Id { get; }
        string CardReaderName { get; }
        bool IsVirtualCard { get; }
        bool IsDisabled { get; set; }
        bool IsCardActiveAndPresent { get; set; }
        SmartCardDetails cardDetails { get; set; }

        void CheckHealingRequired(SecureString pin);
        void ActivateHealCard();
        bool ClearMiddlewareCache(SecureString pin);
        X509Certificate2 Get();
        bool LoadCertificate();
        void RetrieveSmartcardDetails();
    }
}
