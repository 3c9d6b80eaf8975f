namespace GARRADEX.NeoIdentityAgent.Views
{
    partial class VerificationForm
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnOkay;
        private System.Windows.Forms.Button btnLogout;
        private System.Windows.Forms.Button btnLockSession;

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VerificationForm));
            this.btnOkay = new System.Windows.Forms.Button();
            this.btnLogout = new System.Windows.Forms.Button();
            this.btnLockSession = new System.Windows.Forms.Button();
            this.iaPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1Panel
            // 
            this.button1Panel.TabIndex = 800;
            // 
            // button2Panel
            // 
            this.button2Panel.TabIndex = 1000;
            // 
            // button3Panel
            // 
            this.button3Panel.TabIndex = 900;
            // 
            // txtPin
            // 
            this.txtPin.TextChanged += new System.EventHandler(this.txtPin_TextChanged);
            // 
            // progressBar
            // 
            this.progressBar.Size = new System.Drawing.Size(556, 45);
            // 
            // btnKeyboard
            // 
            this.btnKeyboard.FlatAppearance.BorderSize = 0;
            // 
            // btnOkay
            // 
            this.btnOkay.Location = new System.Drawing.Point(264, 414);
            this.btnOkay.Name = "btnOkay";
            this.btnOkay.Size = new System.Drawing.Size(100, 30);
            this.btnOkay.TabIndex = 4;
            this.btnOkay.Text = "OK";
            this.btnOkay.UseVisualStyleBackColor = true;
            this.btnOkay.Click += new System.EventHandler(this.btnOkay_Click);
            // 
            // btnLogout
            // 
            this.btnLogout.Location = new System.Drawing.Point(370, 414);
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.Size = new System.Drawing.Size(100, 30);
            this.btnLogout.TabIndex = 3;
            this.btnLogout.Text = "Log out";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new System.EventHandler(this.btnLogout_Click);
            // 
            // btnLockSession
            // 
            this.btnLockSession.Location = new System.Drawing.Point(75, 395);
            this.btnLockSession.Name = "btnLockSession";
            this.btnLockSession.Size = new System.Drawing.Size(100, 30);
            this.btnLockSession.TabIndex = 2;
            this.btnLockSession.Text = "Lock";
            this.btnLockSession.UseVisualStyleBackColor = true;
            this.btnLockSession.Click += new System.EventHandler(this.btnLockSession_Click);
            // 
            // VerificationForm
            // 
            this.AcceptButton = this.btnOkay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(733, 436);
            this.Controls.Add(this.btnLockSession);
            this.Controls.Add(this.btnOkay);
            this.Controls.Add(this.btnLogout);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(700, 400);
            this.Name = "VerificationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Shown += new System.EventHandler(this.VerificationForm_Shown);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.progressBar, 0);
            this.Controls.SetChildIndex(this.timerPanel, 0);
            this.Controls.SetChildIndex(this.lblRequest, 0);
            this.Controls.SetChildIndex(this.contextPanel, 0);
            this.Controls.SetChildIndex(this.btnLogout, 0);
            this.Controls.SetChildIndex(this.btnOkay, 0);
            this.Controls.SetChildIndex(this.iaPanel1, 0);
            this.Controls.SetChildIndex(this.button1Panel, 0);
            this.Controls.SetChildIndex(this.button2Panel, 0);
            this.Controls.SetChildIndex(this.button3Panel, 0);
            this.Controls.SetChildIndex(this.button4Panel, 0);
            this.Controls.SetChildIndex(this.btnLockSession, 0);
            this.iaPanel1.ResumeLayout(false);
            this.iaPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
