/*
 * Shows a message after authentication with up to three answer buttons and passes each click to an
 * attached observer. ShowForm takes the title, text and response options, shows only the button
 * panels whose button text is among the options, then brings the window forward through IsVisible.
 * AttachPresenter must run before the user can click.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     The message that the server sends after authentication, answered with OK, or with Yes or
    ///     No where the user may choose to update.
    /// </summary>
    public class AuthMessageForm : BaseForm, Core.Presentables.IAuthMessageForm, Core.IPresentable
    {
        /// <summary>
        /// Receives the button clicks; it is null until AttachPresenter runs, and each click
        /// handler calls it without a check.
        /// </summary>
        private IAuthMessageObserver presenter;
        private IContainer components;
        private Button btnOK;
        private Button btnYes;
        private Button btnNo;
        private Label labelDetail;

        public AuthMessageForm()
        {
            InitializeComponent();
            // Removes the last item of the window's system menu, by position.
            var hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            var nCnt = NativeMethods.GetMenuItemCount(hSysMenu);
            NativeMethods.RemoveMenu(hSysMenu, nCnt - 1, NativeMethods.MF_BYPOSITION);

            Text = UserInterfaceStrings.AppTitle;

            ApplyButton(btnOK, button1Panel);
            ApplyButton(btnYes, button2Panel);
            ApplyButton(btnNo, button3Panel);
        }

        public string ViewName => ViewNames.AuthMessageView;

        /// <summary>
        /// Setting false only hides the form; setting true also makes it topmost, shows and
        /// activates it and asks Windows to give it the foreground.
        /// </summary>
        public bool IsVisible
        {
            get => Visible;
            set
            {
                Visible = value;
                if (!value)
                {
                    return;
                }

                TopMost = true;
                Activate();
                Show();
                BringToFront();
                CenterOnPrimaryScreen();
                NativeMethods.SetForegroundWindow(Handle);
            }
        }

        public void AttachPresenter(IAuthMessageObserver presenter)
        {
            this.presenter = presenter;
        }

        /// <summary>
        ///     Shows the buttons that the response options name: "OK", or "Yes" and "No".
        /// </summary>
        public void ShowForm(string title, string message, string[] responseOptions)
        {
            Title = title;
            labelDetail.Text = message;

            // Matching is exact and case-sensitive against the button texts: options "Yes" and
            // "No" show the second and third panels and hide the OK panel. Options naming no
            // button leave none visible, and a null array throws.
            button1Panel.Visible = Array.IndexOf(responseOptions, btnOK.Text) >= 0;
            button2Panel.Visible = Array.IndexOf(responseOptions, btnYes.Text) >= 0;
            button3Panel.Visible = Array.IndexOf(responseOptions, btnNo.Text) >= 0;

            IsVisible = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            presenter.OnOKClicked();
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            presenter.OnYesClicked();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            presenter.OnNoClicked();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The Text values set here are what ShowForm compares the response options with.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.labelDetail = new System.Windows.Forms.Label();
            this.contextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.labelDetail);
            // 
            // labelDetail
            // 
            this.labelDetail.Font = new System.Drawing.Font("Segoe UI Light", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDetail.Location = new System.Drawing.Point(0, 0);
            this.labelDetail.Name = "labelDetail";
            this.labelDetail.Size = new System.Drawing.Size(572, 150);
            this.labelDetail.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnYes
            // 
            this.btnYes.Name = "btnYes";
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "Yes";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.Name = "btnNo";
            this.btnNo.TabIndex = 0;
            this.btnNo.Text = "No";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // AuthMessageForm
            // 
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Name = "AuthMessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.contextPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
