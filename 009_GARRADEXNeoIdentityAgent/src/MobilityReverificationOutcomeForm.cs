/*
 * Shows how a mobility re-verification ended and passes each user choice to the attached observer.
 * Every button, link and user close calls the presenter without a null check, so AttachPresenter
 * must run before the form is shown. ShowOutcome sets the header texts and then shows the form
 * through IsVisible, which raises and centres it. OK and the window's close box both end in
 * OnCancelled, and a user close is cancelled so the form stays open.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     Tells the user how a mobility re-verification ended, and offers the status, the settings,
    ///     locking the session or logging out.
    /// </summary>
    public class MobilityReverificationOutcomeForm : BaseForm, Core.Presentables.IMobilityReverificationOutcomeForm, Core.IPresentable
    {
        private IMobilityReverificationOutcomeObserver presenter;
        private IContainer components;
        private Button btnOK;
        private Button btnLock;
        private Button btnLogout;
        private LinkLabel lnkStatus;
        private LinkLabel lnkSettings;

        public MobilityReverificationOutcomeForm()
        {
            InitializeComponent();

            Text = UserInterfaceStrings.AppTitle;

            // Only three of the four panels are filled here, so button4Panel stays hidden.
            // ApplyButton gives each button its size and position.
            ApplyButton(btnOK, button1Panel);
            ApplyButton(btnLock, button2Panel);
            ApplyButton(btnLogout, button3Panel);
        }

        public string ViewName => ViewNames.MobilityReVerificationSuccessView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Hiding returns straight away. TopMost stays as it was, and nothing is raised or
                // re-centred.
                Visible = value;
                if (!value)
                {
                    return;
                }

                // These steps run in order to lift the window above the others. The last one hands
                // the window handle to the native SetForegroundWindow call.
                TopMost = true;
                Activate();
                Show();
                BringToFront();
                // The form is re-centred on every show, not only on the first one as StartPosition
                // would do.
                CenterOnPrimaryScreen();
                NativeMethods.SetForegroundWindow(Handle);
            }
        }

        public void AttachPresenter(IMobilityReverificationOutcomeObserver presenter)
        {
            this.presenter = presenter;
        }

        public void ShowOutcome(bool isSuccess)
        {
            Title = isSuccess ? "Re-verification succeeded" : "Re-verification failed";
            SetMessage(isSuccess ? "Your session continues." : "Your identity could not be verified.");
            IsVisible = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // OK is treated the same as closing the window: the observer hears OnCancelled.
            presenter.OnCancelled();
        }

        private void btnLock_Click(object sender, EventArgs e)
        {
            presenter.LockSession();
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            presenter.LogOut();
        }

        private void lnkStatus_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            presenter.ShowStatusForm();
        }

        private void lnkSettings_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            presenter.ShowSettingsForm();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only a user close is stopped. Other close reasons, such as Windows shutting down or
            // Application.Exit, let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                presenter.OnCancelled();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the component container when there is one, then lets the base form dispose
            // its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnLock = new System.Windows.Forms.Button();
            this.btnLogout = new System.Windows.Forms.Button();
            this.lnkStatus = new System.Windows.Forms.LinkLabel();
            this.lnkSettings = new System.Windows.Forms.LinkLabel();
            this.contextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.lnkStatus);
            this.contextPanel.Controls.Add(this.lnkSettings);
            // 
            // lnkStatus
            // 
            this.lnkStatus.Location = new System.Drawing.Point(0, 8);
            this.lnkStatus.Name = "lnkStatus";
            this.lnkStatus.Size = new System.Drawing.Size(200, 20);
            this.lnkStatus.TabIndex = 0;
            this.lnkStatus.TabStop = true;
            this.lnkStatus.Text = "Status";
            this.lnkStatus.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkStatus_LinkClicked);
            // 
            // lnkSettings
            // 
            this.lnkSettings.Location = new System.Drawing.Point(0, 32);
            this.lnkSettings.Name = "lnkSettings";
            this.lnkSettings.Size = new System.Drawing.Size(200, 20);
            this.lnkSettings.TabIndex = 1;
            this.lnkSettings.TabStop = true;
            this.lnkSettings.Text = "Settings";
            this.lnkSettings.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSettings_LinkClicked);
            // 
            // btnOK
            // 
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnLock
            // 
            this.btnLock.Name = "btnLock";
            this.btnLock.TabIndex = 0;
            this.btnLock.Text = "Lock";
            this.btnLock.UseVisualStyleBackColor = true;
            this.btnLock.Click += new System.EventHandler(this.btnLock_Click);
            // 
            // btnLogout
            // 
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.TabIndex = 0;
            this.btnLogout.Text = "Log out";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // MobilityReverificationOutcomeForm
            // 
            this.AcceptButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Name = "MobilityReverificationOutcomeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.contextPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
