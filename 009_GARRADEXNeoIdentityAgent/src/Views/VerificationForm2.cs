/*
 * Asks for the card, or the card and its PIN, while a countdown runs. Showing the form clears the
 * PIN, disables OK and starts the countdown from the current UTC time. Each one-second tick
 * recomputes the time left from that start time. Every third remaining second it asks the
 * presenter to check the desktop, and at zero it stops and reports VerificationCountdownExpired. A
 * typed PIN goes to the presenter as a read-only SecureString. Disposal is sent to the thread
 * passed in at construction.
 */
using System;
using System.Security;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;

namespace GARRADEX.NeoIdentityAgent.Views
{
    using Core.Presentables;

    /// <summary>
    ///     The re-verification form on the second desktop: asks for the card, or the card and its
    ///     PIN, before a locked session goes on, and locks Windows when its countdown runs out.
    /// </summary>
    public class VerificationForm2 : BaseForm, IVerificationForm2, Core.IPresentable2
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// The thread passed in at construction; Dispose sends the disposal work to it through
        /// RunOnThread.
        /// </summary>
        private readonly System.Threading.Thread _secondUiThread;
        private readonly Timer countDownTimer;
        /// <summary>
        /// Set by StartCountdownTimer and used on each tick to measure the time elapsed.
        /// </summary>
        private DateTimeOffset countdownStartTime;
        private ReverificationType reverificationType;
        private IVerificationObserver2 presenter;
        private System.ComponentModel.IContainer components;
        private Button btnOkay;
        private Button btnLogout;
        private Button btnLockSession;
        private bool isReadingCard;

        public VerificationForm2(IEventAggregator eventAggregator, System.Threading.Thread secondUIThread)
        {
            InitializeComponent();
            _secondUiThread = secondUIThread;
            this.eventAggregator = eventAggregator;

            // Removes the last entry of the window's system menu, counted by position.
            var hMenu = NativeMethods.GetSystemMenu(Handle, false);
            var menuItemCount = NativeMethods.GetMenuItemCount(hMenu);
            NativeMethods.RemoveMenu(hMenu, menuItemCount - 1, NativeMethods.MF_BYPOSITION);

            countDownTimer = new Timer { Interval = 1000 };
            countDownTimer.Tick += countDownTimer_Tick;

            Text = UserInterfaceStrings.AppTitle;

            ApplyButton(btnOkay, button1Panel);
            ApplyButton(btnLogout, button2Panel);
            ApplyButton(btnLockSession, button3Panel);
        }

        /// <summary>
        ///     Seconds the form waits for the user before Windows is locked: the mobility settings
        ///     for a mobility re-verification, else the two-factor prompt time.
        /// </summary>
        protected virtual int Countdown
        {
            // Read again on every tick, so a change of type or setting during a countdown changes
            // the time left.
            get
            {
                switch (reverificationType)
                {
                    case ReverificationType.Mobility_Idle:
                    case ReverificationType.Mobility_CertificateOnly:
                        // Idle and certificate-only re-verification share the one-factor setting.
                        return ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationTimeToShowOneFactorReverification);
                    case ReverificationType.Mobility_CertificateAndPin:
                        return ConfigReader.Instance.GetInt32(ConfigurationKeys.ReverificationTimeToShowTwoFactorReverification);
                    default:
                        return ConfigReader.Instance.GetInt32(ConfigurationKeys.TimeToShowTwoFactorReverificationPromptInSeconds);
                }
            }
        }

        public string ViewName => ViewNames.VerificationView;

        public string UserName { get; set; }

        public string SessionStatus
        {
            set => SetRequest(value);
        }

        public string ErrorMessage
        {
            set => SetError(value);
        }

        public ReverificationType ReverificationType
        {
            set => reverificationType = value;
        }

        public bool IsReadingCard
        {
            set
            {
                // Only a real change updates the progress. It starts at 1 with the message and
                // goes back to 0 with an empty text.
                if (isReadingCard != value)
                {
                    isReadingCard = value;
                    SetProgress(value ? 1 : 0, value ? "Checking Smartcard" : string.Empty);
                }
            }
        }

        public bool IsVisible
        {
            get => Visible;
            set
            {
                if (Visible == value)
                {
                    return;
                }

                // The PIN box is cleared on every change of visibility, both showing and hiding.
                ClearPIN();
                Visible = value;

                if (value)
                {
                    Logger.Info("VerificationForm2 - being set to be visible.");
                    // OK stays disabled until txtPin_TextChanged sees at least one character.
                    btnOkay.Enabled = false;
                    StartCountdownTimer();
                    TopMost = true;
                    Activate();
                    Show();
                    BringToFront();
                    CenterOnPrimaryScreen();
                    NativeMethods.SetForegroundWindow(Handle);
                    txtPin.Focus();
                }
                else
                {
                    Logger.Info("VerificationForm2 - being hidden.");
                    StopCountdownTimer();
                    // Hiding calls the presenter without a null check, so a presenter must be
                    // attached before the form is first hidden.
                    presenter.HideKeyboard();
                }
            }
        }

        public void AttachPresenter(IVerificationObserver2 presenter)
        {
            this.presenter = presenter;
        }

        public void StartCountdownTimer()
        {
            countdownStartTime = DateTimeOffset.UtcNow;
            SetTimer(string.Format(UserInterfaceStrings.LockCountdownWarning, Countdown));
            countDownTimer.Start();
        }

        public void StopCountdownTimer()
        {
            countDownTimer.Stop();
            SetTimer(string.Empty);
        }

        private void countDownTimer_Tick(object sender, EventArgs e)
        {
            // The time is measured from the start, not counted by ticks, so late or missed ticks
            // do not delay the lock. Example: Countdown 30, started 12.7 s ago: elapsed truncates
            // to 12, remaining is 18, and 18 % 3 == 0 triggers CheckOnSecondDesktop.
            var elapsedSeconds = (int)(DateTimeOffset.UtcNow - countdownStartTime).TotalSeconds;
            int remainingSeconds = Countdown - elapsedSeconds;

            SetTimer(string.Format(UserInterfaceStrings.LockCountdownWarning, remainingSeconds));
            // The remaining time can go below zero between ticks. Any value of 0 or less stops the
            // timer first, so expiry is reported once.
            if (remainingSeconds > 0)
            {
                // periodically check to see if there has been a switch from secure desktop
                if (remainingSeconds % 3 == 0)
                {
                    presenter.CheckOnSecondDesktop();
                }
            }
            else
            {
                countDownTimer.Stop();
                presenter.VerificationCountdownExpired();
            }
        }

        private void btnOkay_Click(object sender, EventArgs e)
        {
            // The PIN is copied into the SecureString one character at a time and made read-only.
            // The text box is cleared before the presenter gets the PIN.
            var pin = new SecureString();
            foreach (var c in txtPin.Text)
            {
                pin.AppendChar(c);
            }

            pin.MakeReadOnly();
            ClearPIN();
            presenter.PinChanged(pin);
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            ClearPIN();
            presenter.Logout();
        }

        private void btnLockSession_Click(object sender, EventArgs e)
        {
            presenter.LockSession();
        }

        private void txtPin_TextChanged(object sender, EventArgs e)
        {
            // Any text enables OK and clears the error left from an earlier attempt.
            btnOkay.Enabled = txtPin.Text.Length > 0;
            if (btnOkay.Enabled)
            {
                SetError(string.Empty);
            }
        }

        protected override void btnKeyboard_Click(object sender, EventArgs e)
        {
            if (isKeyboardButtonDisplayed)
            {
                presenter.ShowKeyboard(Handle);
                txtPin.Focus();
            }
        }

        protected override void PreProgressUpdateHook()
        {
            base.PreProgressUpdateHook();

            // The bar moves on 5 per update and wraps back to 1 on reaching 100. For example, 96 +
            // 5 = 101, which becomes 1.
            int position = progressBar.Value + 5;
            if (position >= 100)
            {
                position = 1;
            }

            SetProgress(position, "Checking Smartcard");
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A user close calls Logout and, unlike the other forms, the close is not cancelled
            // here.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                presenter.Logout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The form and its timer were made for the thread in _secondUiThread, so their
            // disposal runs there.
            this.RunOnThread(_secondUiThread, DisposeOnCorrectThread, disposing);
        }

        private void DisposeOnCorrectThread(bool disposing)
        {
            Logger.Info("VerificationForm2 - Dispose.");
            if (disposing)
            {
                // The countdown timer is created in the constructor, not in components, so it is
                // disposed here separately.
                countDownTimer.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnOkay = new System.Windows.Forms.Button();
            this.btnLogout = new System.Windows.Forms.Button();
            this.btnLockSession = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtPin
            // 
            this.txtPin.TextChanged += new System.EventHandler(this.txtPin_TextChanged);
            // 
            // btnOkay
            // 
            this.btnOkay.Name = "btnOkay";
            this.btnOkay.TabIndex = 0;
            this.btnOkay.Text = "OK";
            this.btnOkay.UseVisualStyleBackColor = true;
            this.btnOkay.Click += new System.EventHandler(this.btnOkay_Click);
            // 
            // btnLogout
            // 
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.TabIndex = 0;
            this.btnLogout.Text = "Log out";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // btnLockSession
            // 
            this.btnLockSession.Name = "btnLockSession";
            this.btnLockSession.TabIndex = 0;
            this.btnLockSession.Text = "Lock";
            this.btnLockSession.UseVisualStyleBackColor = true;
            this.btnLockSession.Click += new System.EventHandler(this.btnLockSession_Click);
            // 
            // VerificationForm2
            // 
            this.AcceptButton = this.btnOkay;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Name = "VerificationForm2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
