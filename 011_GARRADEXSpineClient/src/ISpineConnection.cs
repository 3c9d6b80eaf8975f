/*
 * Session contract used by the presenters. RequestChallenge and SetCertificate come before
 * SignChallenge, which comes before AuthenticateChallenge; SetRole follows when several roles are
 * offered. An unlock runs SignChallenge and then UnlockSession. Disconnect ends the session in
 * every state.
 */
namespace GARRADEX.SpineClient
{
    using System.Security;
    using System.Security.Cryptography.X509Certificates;

    using GARRADEX.NeoCrossCutter;

    public interface ISpineConnection
    {
        bool IsLoggedIn { get; }

        bool IsLocked { get; set; }

        bool Mobility { get; set; }

        bool TrainingMode { get; set; }

        string Readername { get; set; }

        SecureString Securepin { get; set; }

        IJobRole CurrentUserRole { get; }

        ValidateResponse ValidationResponse { get; }

        void RequestChallenge();

        void SetCertificate(X509Certificate2 certificate);

        void SignChallenge();

        void AuthenticateChallenge();

        void SetRole(IJobRole role);

        void LockSession();

        void UnlockSession();

        void HandleWindowsLocking();

        void Disconnect(bool killProcesses);
    }
}
