/*
 * Shows a window after the card is removed that asks the user to lock or log out, and picks Lock
 * by itself when a countdown runs out. Button clicks and the expiring timer all store the choice
 * in secureScreenOption and then call the presenter's OnOptionSelected. ShouldLockScreen and
 * ShouldLogOut expose that choice. Making the form visible stamps a start time and starts a
 * one-second timer, and each tick recomputes the time left from that stamp. AttachPresenter must
 * run before the form is shown or closed, because the handlers call the presenter directly.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    public class CardRemovedForm : BaseForm, Core.Presentables.ICardRemovedView, Core.IPresentable2
    {
        /// <summary>
        /// Ticks every second while the form is shown, and is owned by components, so disposing the
        /// form also disposes the timer.
        /// </summary>
        private readonly Timer countDownTimer;
        private ICardRemovedObserver presenter;
        /// <summary>
        /// UTC time the form last became visible. The tick handler measures elapsed time from it,
        /// so late or skipped ticks do not stretch the countdown.
        /// </summary>
        private DateTimeOffset countdownStartTime;
        private SecureScreenOption secureScreenOption;
        private Button btnLock;
        private Button btnLogout;
        private readonly System.Threading.Thread _secondUiThread;
        private IContainer components;

        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public CardRemovedForm(System.Threading.Thread secondUIThread)
        {
            InitializeComponent();
            _secondUiThread = secondUIThread;
            // Removes the last entry of the window's system menu, located by position from the
            // item count.
            var hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            var nCnt = NativeMethods.GetMenuItemCount(hSysMenu);
            NativeMethods.RemoveMenu(hSysMenu, nCnt - 1, NativeMethods.MF_BYPOSITION);

            // InitializeComponent here creates no container, so one is made here and the timer is
            // added to it for disposal.
            components = new System.ComponentModel.Container();
            countDownTimer = new Timer(components) { Interval = 1000 };
            countDownTimer.Tick += countDownTimer_Tick;

            Icon = Resources.Icons.chip_connected_16;
            Text = UserInterfaceStrings.AppTitle;

            Title = UserInterfaceStrings.CardRemovedTitle;
            SetMessage(UserInterfaceStrings.CardRemovedInstructions);

            // Remove possibility of user tabbing (to hide the text box border)
            txtPin.TabStop = false;

            ApplyButton(btnLock, button1Panel);
            ApplyButton(btnLogout, button2Panel);
        }

        /// <summary>
        /// Seconds before the form locks on its own. It is read from configuration on every access
        /// and capped at 60, so a setting of 90 gives 60 and a setting of 45 stays 45.
        /// </summary>
        protected virtual int Countdown
        {
            get
            {
                var replyTimeout = ConfigReader.Instance.GetInt32(ConfigurationKeys.SessionLockTimeoutInSeconds);

                // maximum of 60 seconds
                if (replyTimeout > 60)
                {
                    return 60;
                }

                return replyTimeout;
            }
        }

        public string ViewName => ViewNames.CardRemovedView;

        /// <summary>
        /// ShouldLockScreen and ShouldLogOut share secureScreenOption, so setting either one to
        /// false selects the other option.
        /// </summary>
        public bool ShouldLockScreen
        {
            get => secureScreenOption.Equals(SecureScreenOption.Lock);
            set => secureScreenOption = value ? SecureScreenOption.Lock : SecureScreenOption.Logout;
        }

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Returning when nothing changes keeps a repeated show from restarting the
                // countdown.
                if (Visible == value)
                {
                    return;
                }

                Visible = value;

                if (value)
                {
                    Logger.Info("CardRemovedForm - being set to be visible.");
                    SetTimer(string.Format(UserInterfaceStrings.LockCountdownWarning, Countdown));

                    countdownStartTime = DateTimeOffset.UtcNow;
                    countDownTimer.Start();
                    TopMost = true;
                    Activate();
                    Show();
                    BringToFront();
                    CenterOnPrimaryScreen();
                    // Focus goes to Lock, which is also the form's AcceptButton, so pressing Enter
                    // chooses locking.
                    btnLock.Select();
                    NativeMethods.SetForegroundWindow(Handle);

                }
                else
                {
                    Logger.Info("CardRemovedForm - being hidden.");
                    countDownTimer.Stop();
                }
            }
        }

        public bool ShouldLogOut
        {
            get => secureScreenOption.Equals(SecureScreenOption.Logout);
            set => secureScreenOption = value ? SecureScreenOption.Logout : SecureScreenOption.Lock;
        }

        public void AttachPresenter(ICardRemovedObserver presenter)
        {
            this.presenter = presenter;
        }

        private void btnLock_Click(object sender, EventArgs e)
        {
            countDownTimer.Stop();
            secureScreenOption = SecureScreenOption.Lock;
            presenter.OnOptionSelected();
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            countDownTimer.Stop();
            secureScreenOption = SecureScreenOption.Logout;
            presenter.OnOptionSelected();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a close made by the user logs out; closes started from code do not call the
            // presenter.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                presenter.Logout();
            }
        }

        private void countDownTimer_Tick(object sender, EventArgs e)
        {
            // Seconds are truncated, so 1.9 s elapsed counts as 1, and with a 60-second countdown
            // the first tick shows 59.
            var elapsedSeconds = (int)(DateTimeOffset.UtcNow - countdownStartTime).TotalSeconds;
            int remainingSeconds = Countdown - elapsedSeconds;

            Logger.Info($"CardRemovedForm - Countdown timer has {remainingSeconds} seconds remaining.");

            SetTimer(string.Format(UserInterfaceStrings.LockCountdownWarning, remainingSeconds));
            if (remainingSeconds > 0)
            {
                // periodically check to see if there has been a switch from secure desktop
                if (remainingSeconds % 3 == 0)
                {
                    // With a 60-second countdown this runs at about 57, 54, 51 seconds left and so
                    // on.
                    presenter.CheckOnSecondDesktop();
                }
            }
            else
            {
                // Once the time left reaches zero or below, the form chooses Lock and reports it
                // the same way a Lock click does.
                countDownTimer.Stop();
                secureScreenOption = SecureScreenOption.Lock;
                presenter.OnOptionSelected();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cleanup goes through RunOnThread with the thread given to the constructor, and
            // DisposeOnCorrectThread does the actual work.
            this.RunOnThread(_secondUiThread, DisposeOnCorrectThread, disposing);
        }
        private void DisposeOnCorrectThread(bool disposing)
        {
            Logger.Info("CardRemovedForm - Dispose.");
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CardRemovedForm));
            this.btnLock = new System.Windows.Forms.Button();
            this.btnLogout = new System.Windows.Forms.Button();
            this.button1Panel.SuspendLayout();
            this.button2Panel.SuspendLayout();
            this.iaPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1Panel
            // 
            this.button1Panel.Controls.Add(this.btnLock);
            this.button1Panel.TabIndex = 900;
            // 
            // button2Panel
            // 
            this.button2Panel.Controls.Add(this.btnLogout);
            this.button2Panel.TabIndex = 1000;
            // 
            // btnKeyboard
            // 
            this.btnKeyboard.FlatAppearance.BorderSize = 0;
            // 
            // btnLock
            // 
            this.btnLock.Location = new System.Drawing.Point(17, 8);
            this.btnLock.Name = "btnLock";
            this.btnLock.Size = new System.Drawing.Size(100, 30);
            this.btnLock.TabIndex = 0;
            this.btnLock.Text = "Lock";
            this.btnLock.UseVisualStyleBackColor = true;
            this.btnLock.Click += new System.EventHandler(this.btnLock_Click);
            // 
            // btnLogout
            // 
            this.btnLogout.Location = new System.Drawing.Point(27, 12);
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.Size = new System.Drawing.Size(75, 23);
            this.btnLogout.TabIndex = 28;
            this.btnLogout.Text = "Log out";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // CardRemovedForm
            // 
            this.AcceptButton = this.btnLock;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(700, 400);
            this.Name = "CardRemovedForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.button1Panel.ResumeLayout(false);
            this.button2Panel.ResumeLayout(false);
            this.iaPanel1.ResumeLayout(false);
            this.iaPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
