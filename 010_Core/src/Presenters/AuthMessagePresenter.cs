/*
 * Shows a prompt after sign-in when an update-required event arrives, and turns the user's answer
 * into an update redirect, a dismissal or a logout. The constructor subscribes to the
 * update-required and certificate-withdrawn events. Start then attaches the presenter to the view,
 * which calls back the OK, Yes, No and Logout handlers. UpdateRequired stores the validate
 * response in a field that OnYesClicked reads later. For a mandatory update the presenter acts
 * right after showing the form, without waiting for a button.
 */
namespace Core.Presenters
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    using Core.CertificateHandlers;
    using Core.Certificates;
    using Core.Extensions;
    using Core.Presentables;
    using GARRADEX.ICardServiceProvider.Events;
    using GARRADEX.NeoCrossCutter;
    using GARRADEX.NeoCrossCutter.Observers;
    using GARRADEX.SpineClient;
    using GARRADEX.SpineClient.Events;
    using NLog;

    public class AuthMessagePresenter : IAuthMessageObserver
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IAuthMessageForm view;

        private readonly IEventAggregator eventAggregator;

        private readonly CertificatesContext certificateContext;

        private readonly IApplicationContext applicationContext;

        private readonly ISpineConnection spineConnection;

        /// <summary>
        /// Holds the response from the latest update event. It stays null until UpdateRequired
        /// first runs.
        /// </summary>
        private ValidateResponse validateResponse;

        public AuthMessagePresenter(
            IAuthMessageForm view,
            IEventAggregator eventAggregator,
            CertificatesContext certificateContext,
            IApplicationContext applicationContext,
            ISpineConnection spineConnection)
        {
            this.view = view;
            this.eventAggregator = eventAggregator;
            this.certificateContext = certificateContext;
            this.spineConnection = spineConnection;
            this.applicationContext = applicationContext;

            this.eventAggregator
                .GetEvent<OnUpdateRequiredEvent>()
                .Subscribe(x => this.UpdateRequired(x));

            this.eventAggregator
                .GetEvent<OnCertificateWithdrawnEvent>()
                .Subscribe(x => this.Close());
        }

        public void Start()
        {
            this.view.AttachPresenter(this);
        }

        private void UpdateRequired(OnUpdateDetails onUpdateDetails)
        {
            string title = UserInterfaceStrings.SmartCardExpiryTitleExpiry;
            string message = null;
            this.validateResponse = onUpdateDetails.ValidateResponse;

            // A mandatory update offers only an acknowledgement; otherwise the user chooses
            // whether to update.
            string[] responseOptions = onUpdateDetails.IsMustUpdatedChecked ? new[] { "OK" } : new[] { "Yes", "No" };

            // A post-auth message takes precedence over an error. If both are empty, the form
            // shows the expiry title with a null message.
            if (!string.IsNullOrEmpty(this.validateResponse.PostAuthMessage))
            {
                message = this.validateResponse.PostAuthMessage;
            }
            else if (!string.IsNullOrEmpty(this.validateResponse.ErrorCode))
            {
                Logger.Warn($"Login Process Failed: ErrorCode={this.validateResponse.ErrorCode}, ErrorMessage={this.validateResponse.ErrorMessage}, ErrorReporter={this.validateResponse.ErrorReporter}");
                message = $"{UserInterfaceStrings.AuthenticationError}\r\n\r\nDetails:\r\n{this.validateResponse.ErrorCode}: {this.validateResponse.ErrorMessage}";
                title = UserInterfaceStrings.SmartCardExpiryTitleGeneral;
            }

            this.view.ShowForm(
                title,
                message,
                responseOptions);

            // The mandatory path runs straight after ShowForm, so OnOKClicked only hides the form.
            if (onUpdateDetails.IsMustUpdatedChecked)
            {
                string identityAgentSystem = string.Empty;
                // The subject CN of the contact certificate is passed on as the identity. It stays
                // empty when no certificate loads.
                X509Certificate2 cert = this.certificateContext.ActiveCertificate.LoadCertificate(LoadCertificateType.Contact);
                if (cert != null)
                {
                    identityAgentSystem = cert.ReadSubjectCN();
                }

                // Redirection happens only for MUST_UPDATE, but the connection below is dropped
                // either way.
                if (this.validateResponse.PostAuthStateValue == ValidateResponse.PostAuthState.MUST_UPDATE)
                {
                    this.applicationContext.RedirectToUpdateApplication(this.validateResponse, identityAgentSystem);
                }

                // Passes false, where Logout passes true.
                this.spineConnection.Disconnect(false);
            }
        }

        public void OnOKClicked()
        {
            this.view.IsVisible = false;
        }

        /// <summary>
        /// Redirects whatever the stored PostAuthState is, using the response saved by the last
        /// UpdateRequired call.
        /// </summary>
        public void OnYesClicked()
        {
            this.view.IsVisible = false;
            string identityAgentSystem = string.Empty;
            X509Certificate2 cert = this.certificateContext.ActiveCertificate.LoadCertificate(LoadCertificateType.Contact);
            if (cert != null)
            {
                identityAgentSystem = cert.ReadSubjectCN();
            }

            this.applicationContext.RedirectToUpdateApplication(this.validateResponse, identityAgentSystem);
        }

        public void OnNoClicked()
        {
            this.view.IsVisible = false;
        }

        public void Logout()
        {
            this.spineConnection.Disconnect(true);
        }

        /// <summary>
        /// Runs when a certificate is withdrawn. It only hides the form, leaving the stored
        /// response and the connection untouched.
        /// </summary>
        private void Close()
        {
            if (this.view.IsVisible)
            {
                this.view.IsVisible = false;
            }
        }
    }
}
