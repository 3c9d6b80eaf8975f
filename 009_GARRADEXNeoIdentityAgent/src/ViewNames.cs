namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     Names of the views that will be displayed on the screen.
    /// </summary>
    public static class ViewNames
    {
        // ReSharper disable MemberCanBePrivate.Global

        /// <summary>
        ///     The PIN view.
        /// </summary>
        public const string PinView = "Pin";

        /// <summary>
        ///     The role selection view.
        /// </summary>
        public const string RoleSelectionView = "RoleSelection";

        /// <summary>
        ///     The notification area view.
        /// </summary>
        public const string NotificationAreaView = "NotificationArea";

        /// <summary>
        ///     The progress view.
        /// </summary>
        public const string ProgressView = "Progress";

        /// <summary>
        ///     The card removed view.
        /// </summary>
        public const string CardRemovedView = "CardRemoved";

        /// <summary>
        ///     The verification view.
        /// </summary>
        public const string VerificationView = "Verification";

        /// <summary>
        ///     The status view.
        /// </summary>
        public const string StatusView = "Status";

        /// <summary>
        ///     The settings view.
        /// </summary>
        public const string SettingsView = "Settings";

        /// <summary>
        ///     The main authentication message view.
        /// </summary>
        public const string AuthMessageView = "AuthMessage";

        /// <summary>
        ///     The inactivity check display view.
        /// </summary>
        public const string IdleCheckView = "IdleCheck";

        /// <summary>
        ///     The mobility re-verification success view
        /// </summary>
        public const string MobilityReVerificationSuccessView = "MobilityReverificationSuccess";

        /// <summary>
        /// The curtain view, showing a gray background between secure screens
        /// </summary>
        public const string CurtainView = "Curtain";

        /// <summary>
        /// The message view, showing the message given
        /// </summary>
        public const string MessageView = "Message";

        // ReSharper restore MemberCanBePrivate.Global
    }
}
