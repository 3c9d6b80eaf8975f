/*
 * Shows a titled message with an optional clickable link and an OK button, and raises itself above
 * other windows when shown. ShowForm and ShowForm2 fill the label, add the link text after a blank
 * line, store the URL in the link's data and then set IsVisible. Clicking the link opens the
 * stored URL with Process.Start, and both OK and a close by the user call the presenter's
 * HideView.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    public class MessageForm : BaseForm, Core.Presentables.IMessageForm, Core.IPresentable
    {
        private IMessageObserver presenter;
        private IContainer components;
        private Button btnOK;
        private LinkLabel labelDetail;

        public MessageForm()
        {
            InitializeComponent();
            // Removes the last entry of the window's system menu, located by position from the
            // item count.
            var hSysMenu = NativeMethods.GetSystemMenu(Handle, false);
            var nCnt = NativeMethods.GetMenuItemCount(hSysMenu);
            NativeMethods.RemoveMenu(hSysMenu, nCnt - 1, NativeMethods.MF_BYPOSITION);

            Text = UserInterfaceStrings.AppTitle;

            // Remove possibility of user tabbing (to hide the text box border)
            txtPin.TabStop = false;

            ApplyButton(btnOK, button1Panel);
            btnOK.Enabled = true;
        }

        public void AttachPresenter(IMessageObserver presenter)
        {
            this.presenter = presenter;
        }

        public string ViewName => "AuthMessage";

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // There is no check for an unchanged value, so every show repeats the raise and
                // foreground steps.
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

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                presenter.HideView();
            }
        }

        public void ShowForm(string title, string message, string link)
        {
            Title = title;

            // Horrible hack to avoid resizing the message form.
            labelDetail.Text = message;

            // Setup the link
            if (link != null)
            {
                var messageLength = message.Length;
                var linkLength = link.Length;

                labelDetail.Text += "\n\n" + link;
                // The link starts after the message and the two newlines, so a 4-character message
                // with a 10-character link gives LinkArea(6, 10).
                labelDetail.LinkArea = new LinkArea(messageLength + 2, linkLength);
                // Links[0] is the single link created by LinkArea, and its data is what
                // labelDetail_LinkClicked opens.
                labelDetail.Links[0].LinkData = link;
                labelDetail.TabStop = false;
            }

            IsVisible = true;
        }

        public void ShowForm2(string title, string message1, string link, string linkMessage, string message2)
        {
            Title = title;

            // Horrible hack to avoid resizing the message form.
            labelDetail.Text = message1;

            // Setup the link
            if (link != null)
            {
                // The visible link text is linkMessage rather than the URL, and message2 follows
                // after another blank line. Without a link, only message1 is shown.
                var message1Length = message1.Length;
                var linkLength = linkMessage.Length;

                labelDetail.Text += "\n\n" + linkMessage + "\n\n" + message2;
                // For example, a 5-character message1 with link text "here" gives LinkArea(7, 4).
                labelDetail.LinkArea = new LinkArea(message1Length + 2, linkLength);
                labelDetail.Links[0].LinkData = link;
                labelDetail.TabStop = false;
            }

            IsVisible = true;
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            presenter.HideView();
        }

        private void labelDetail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Change the color of the link text by setting LinkVisited to true.
            labelDetail.LinkVisited = true;

            // Call the Process.Start method to open the default browser with a URL
            if (e.Link.LinkData is string uri)
            {
                // Link data that is not a string is ignored.
                Process.Start(uri);
            }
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageForm));
            this.labelDetail = new System.Windows.Forms.LinkLabel();
            this.btnOK = new System.Windows.Forms.Button();
            this.contextPanel.SuspendLayout();
            this.iaPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1Panel
            // 
            this.button1Panel.TabIndex = 900;
            // 
            // button2Panel
            // 
            this.button2Panel.TabIndex = 1000;
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.labelDetail);
            this.contextPanel.Location = new System.Drawing.Point(83, 171);
            this.contextPanel.Size = new System.Drawing.Size(572, 168);
            // 
            // btnKeyboard
            // 
            this.btnKeyboard.FlatAppearance.BorderSize = 0;
            // 
            // labelDetail
            // 
            this.labelDetail.Font = new System.Drawing.Font("Segoe UI Light", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDetail.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.labelDetail.Location = new System.Drawing.Point(0, 0);
            this.labelDetail.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelDetail.Name = "labelDetail";
            this.labelDetail.Size = new System.Drawing.Size(572, 150);
            this.labelDetail.TabIndex = 13;
            this.labelDetail.Text = "[Detail]";
            this.labelDetail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelDetail_LinkClicked);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(74, 641);
            this.btnOK.Margin = new System.Windows.Forms.Padding(2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 30);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // MessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Controls.Add(this.btnOK);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(700, 400);
            this.Name = "MessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Controls.SetChildIndex(this.iaPanel1, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.progressBar, 0);
            this.Controls.SetChildIndex(this.lblRequest, 0);
            this.Controls.SetChildIndex(this.timerPanel, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.button1Panel, 0);
            this.Controls.SetChildIndex(this.button2Panel, 0);
            this.Controls.SetChildIndex(this.button3Panel, 0);
            this.Controls.SetChildIndex(this.button4Panel, 0);
            this.Controls.SetChildIndex(this.contextPanel, 0);
            this.contextPanel.ResumeLayout(false);
            this.iaPanel1.ResumeLayout(false);
            this.iaPanel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
