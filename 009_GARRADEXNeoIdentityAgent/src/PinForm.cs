/*
 * Collects the smartcard PIN and hands it to the attached IPinObserver as a read-only
 * SecureString. It also passes on changes to the training and mobility options. The constructor
 * reads the configuration once to decide which options and links appear, shows the PIN row and
 * leaves OK disabled until something is typed. IsVisible acts only on a real change, clears the
 * PIN each time, and when showing copies the mobility flag from the mode before raising the
 * window.
 */
using System;
using System.Security;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     The log-in form: asks for the PIN of the card put in and shows the progress of the
    ///     sign-in. The training and mobility options are offered where the settings allow them;
    ///     the mobility option shows the mode's flag each time the form shows.
    /// </summary>
    public class PinForm : BaseForm, Core.Presentables.IPinForm, Core.IPresentable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IMode mode;
        private IPinObserver presenter;
        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox chkTrainingMode;
        private CheckBox chkMobilityPersistence;
        private LinkLabel lnkTerms;

        public PinForm(IMode mode)
        {
            this.mode = mode;
            InitializeComponent();

            Text = UserInterfaceStrings.AppTitle;
            Title = "Log on with your smartcard";
            SetMessage("Enter the PIN of your smartcard.");

            // The configuration is read only here, so a changed setting shows only on a newly
            // built form.
            chkTrainingMode.Visible = ConfigReader.Instance.GetBool(ConfigurationKeys.EnableTrainingOption);
            chkMobilityPersistence.Visible = ConfigReader.Instance.GetBool(ConfigurationKeys.MobilityPersistence_Available);
            lnkTerms.Visible = !string.IsNullOrEmpty(ConfigReader.Instance.GetString(ConfigurationKeys.EUATermsUrl));

            RequestPIN();
            ApplyButton(btnOK, button1Panel);
            ApplyButton(btnCancel, button2Panel);
            // OK stays disabled until txtPin_TextChanged sees at least one character.
            btnOK.Enabled = false;
        }

        public string ViewName => ViewNames.PinView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Setting the same value does nothing. A repeated show therefore neither clears a
                // PIN being typed nor raises the window again.
                if (Visible == value)
                {
                    return;
                }

                // The PIN box is emptied on both hide and show. Clearing it fires TextChanged,
                // which disables OK again.
                ClearPIN();
                Visible = value;

                if (!value)
                {
                    Logger.Info("PinForm - being hidden.");
                    return;
                }

                // Setting Checked below raises CheckedChanged only when the value differs. That
                // handler calls presenter.SetMobilityPersistence, so a presenter must be attached
                // before the form is shown.
                Logger.Info("PinForm - being set to be visible.");
                // A log-out turns mobility off in the mode; the option shows what the mode holds.
                chkMobilityPersistence.Checked = mode.IsMobilityPersistenceEnabled;
                TopMost = true;
                Activate();
                Show();
                BringToFront();
                CenterOnPrimaryScreen();
                NativeMethods.SetForegroundWindow(Handle);
                txtPin.Focus();
            }
        }

        public string ErrorMessage
        {
            set => SetError(value);
        }

        /// <summary>
        ///     Without a certificate to sign in with, the PIN typed is dropped.
        /// </summary>
        public bool IsCertificatePresent
        {
            set
            {
                if (!value)
                {
                    // Passing true leaves the typed PIN in place.
                    ClearPIN();
                }
            }
        }

        public void SetNormalMessage(string message)
        {
            SetRequest(message);
        }

        public void AttachPresenter(IPinObserver presenter)
        {
            this.presenter = presenter;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The characters are copied into a SecureString, which is then made read-only so the
            // receiver cannot change it. The box is cleared before the presenter is called, and
            // that also disables OK.
            var pin = new SecureString();
            foreach (var c in txtPin.Text)
            {
                pin.AppendChar(c);
            }

            pin.MakeReadOnly();
            ClearPIN();
            presenter.PinChanged(pin);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            presenter.OnCancelled();
        }

        private void txtPin_TextChanged(object sender, EventArgs e)
        {
            // For example, "1234" enables OK, and clearing the box back to "" disables it again.
            btnOK.Enabled = txtPin.Text.Length > 0;
        }

        private void chkTrainingMode_CheckedChanged(object sender, EventArgs e)
        {
            // Fires on every change of Checked, whether the user clicks the box or code sets the
            // value.
            presenter.SetTrainingMode(chkTrainingMode.Checked);
        }

        private void chkMobilityPersistence_CheckedChanged(object sender, EventArgs e)
        {
            presenter.SetMobilityPersistence(chkMobilityPersistence.Checked);
        }

        private void lnkTerms_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            presenter.OnTermsClicked();
        }

        protected override void btnKeyboard_Click(object sender, EventArgs e)
        {
            // The button is hidden when the system is not a tablet, so the click acts only when
            // the flag is set. Focus returns to the PIN box so the keys typed go there.
            if (isKeyboardButtonDisplayed)
            {
                presenter.ShowKeyboard();
                txtPin.Focus();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A user close is cancelled and reported as OnCancelled, the same as the Cancel
            // button; the presenter decides what happens next.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                presenter.OnCancelled();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The null check lets the form's visibility change before a presenter is attached.
            // Otherwise the keyboard is hidden whenever the form hides, by whatever route.
            if (!Visible && presenter != null)
            {
                presenter.HideKeyboard();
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

        /// <summary>
        /// Hooks TextChanged on the base form's txtPin so OK follows the box's content. Escape goes
        /// to btnCancel through CancelButton, and so to OnCancelled.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.chkTrainingMode = new System.Windows.Forms.CheckBox();
            this.chkMobilityPersistence = new System.Windows.Forms.CheckBox();
            this.lnkTerms = new System.Windows.Forms.LinkLabel();
            this.contextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtPin
            // 
            this.txtPin.TextChanged += new System.EventHandler(this.txtPin_TextChanged);
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.chkTrainingMode);
            this.contextPanel.Controls.Add(this.chkMobilityPersistence);
            this.contextPanel.Controls.Add(this.lnkTerms);
            // 
            // chkTrainingMode
            // 
            this.chkTrainingMode.Location = new System.Drawing.Point(0, 8);
            this.chkTrainingMode.Name = "chkTrainingMode";
            this.chkTrainingMode.Size = new System.Drawing.Size(300, 24);
            this.chkTrainingMode.TabIndex = 0;
            this.chkTrainingMode.Text = "Training mode";
            this.chkTrainingMode.CheckedChanged += new System.EventHandler(this.chkTrainingMode_CheckedChanged);
            // 
            // chkMobilityPersistence
            // 
            this.chkMobilityPersistence.Location = new System.Drawing.Point(0, 36);
            this.chkMobilityPersistence.Name = "chkMobilityPersistence";
            this.chkMobilityPersistence.Size = new System.Drawing.Size(300, 24);
            this.chkMobilityPersistence.TabIndex = 1;
            this.chkMobilityPersistence.Text = "Keep my session when I take my card out (mobility)";
            this.chkMobilityPersistence.CheckedChanged += new System.EventHandler(this.chkMobilityPersistence_CheckedChanged);
            // 
            // lnkTerms
            // 
            this.lnkTerms.Location = new System.Drawing.Point(0, 70);
            this.lnkTerms.Name = "lnkTerms";
            this.lnkTerms.Size = new System.Drawing.Size(300, 20);
            this.lnkTerms.TabIndex = 2;
            this.lnkTerms.TabStop = true;
            this.lnkTerms.Text = "Terms and conditions";
            this.lnkTerms.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkTerms_LinkClicked);
            // 
            // btnOK
            // 
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // PinForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Name = "PinForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.contextPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
