/*
 * Provides the dialog frame the agent's forms share. InitializeComponent lays out fixed controls
 * on a 734×436 fixed-border dialog. Subclasses then fill in the texts, show the PIN row and move
 * their own buttons onto the bottom panels through ApplyButton. The 100 ms progress timer is
 * switched only by SetProgress, so it ticks only after a call with a value above zero. Each tick
 * calls the overridable PreProgressUpdateHook.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     The frame that the agent's dialogs share: a header with the title and a message, the
    ///     request line, the PIN box with its keyboard button (hidden until RequestPIN), the
    ///     countdown, the context area with the error line, the progress bar and up to four
    ///     button panels along the bottom.
    /// </summary>
    public class BaseForm : Form
    {
        protected Panel iaPanel1;
        protected Label lblTitle;
        protected Label lblMessage;
        protected Label lblRequest;
        protected Panel groupBox1;
        protected Label lblPin;
        protected TextBox txtPin;
        protected Button btnKeyboard;
        protected Panel contextPanel;
        protected Label lblStatus;
        protected ProgressBar progressBar;
        protected Label lblProgress;
        protected Panel timerPanel;
        protected Label lblTimer;
        protected Panel button1Panel;
        protected Panel button2Panel;
        protected Panel button3Panel;
        protected Panel button4Panel;
        private Timer progressTimer;

        /// <summary>
        ///     The on-screen keyboard button is shown on tablet PCs only, where the keyboard opens.
        /// </summary>
        protected bool isKeyboardButtonDisplayed;

        public BaseForm()
        {
            InitializeComponent();

            // IsTabletPC comes from the WPF SystemParameters class and is read once here. The flag
            // is kept so that subclass click handlers can check it later.
            isKeyboardButtonDisplayed = SystemParameters.IsTabletPC;
            btnKeyboard.Visible = isKeyboardButtonDisplayed;
        }

        public string Title
        {
            set { lblTitle.Text = value; }
        }

        public void SetMessage(string message)
        {
            lblMessage.Text = message;
        }

        public void SetRequest(string request)
        {
            lblRequest.Text = request;
        }

        public void SetError(string error)
        {
            lblStatus.Text = error;
        }

        public void SetTimer(string text)
        {
            lblTimer.Text = text;
        }

        public void HidePIN()
        {
            groupBox1.Visible = false;
        }

        public void RequestPIN()
        {
            groupBox1.Visible = true;
            txtPin.Focus();
        }

        public void ClearPIN()
        {
            txtPin.Clear();
        }

        /// <summary>
        ///     Shows the progress and its text; while the value is above zero the form calls
        ///     PreProgressUpdateHook on every tick of its progress timer.
        /// </summary>
        public void SetProgress(int value, string text)
        {
            // ProgressBar.Value throws if set outside Minimum..Maximum, so the value is clamped
            // first. With the default 0..100 range, 150 becomes 100 and -5 becomes 0.
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
            lblProgress.Text = text;
            // The timer follows the unclamped value: 150 starts it, while 0 or -5 stops it. A bar
            // left at 0 therefore never calls the hook.
            progressTimer.Enabled = value > 0;
        }

        /// <summary>
        /// The two parameters come in the opposite order to SetProgress, so the step text goes
        /// second there.
        /// </summary>
        public void AddProgressStep(string step, int progress)
        {
            SetProgress(progress, step);
        }

        /// <summary>
        ///     Moves a button onto its panel along the bottom of the form and shows the panel.
        /// </summary>
        public void ApplyButton(Button button, Panel panel)
        {
            // Adding the button to the panel moves it from any earlier parent. From here on its
            // Location is relative to the panel, and the 100×30 button at (10,8) fits inside the
            // 120×46 panel.
            panel.Controls.Add(button);
            button.Location = new System.Drawing.Point(10, 8);
            button.Size = new System.Drawing.Size(100, 30);
            panel.Visible = true;
        }

        public void CenterOnPrimaryScreen()
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            // The working area leaves out the taskbar. For a 1920×1040 area at (0,0) and a 750×475
            // window, the form lands at ((1920-750)/2, (1040-475)/2) = (585, 282).
            Location = new System.Drawing.Point(area.Left + (area.Width - Width) / 2, area.Top + (area.Height - Height) / 2);
        }

        /// <summary>
        /// Does nothing by default, so progress ticks only have an effect in a subclass that
        /// overrides this hook.
        /// </summary>
        protected virtual void PreProgressUpdateHook()
        {
        }

        protected virtual void btnKeyboard_Click(object sender, EventArgs e)
        {
        }

        private void progressTimer_Tick(object sender, EventArgs e)
        {
            PreProgressUpdateHook();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// groupBox1 and all four button panels start hidden. RequestPIN and ApplyButton are what
        /// make them visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.iaPanel1 = new System.Windows.Forms.Panel();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.lblRequest = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.Panel();
            this.lblPin = new System.Windows.Forms.Label();
            this.txtPin = new System.Windows.Forms.TextBox();
            this.btnKeyboard = new System.Windows.Forms.Button();
            this.contextPanel = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblProgress = new System.Windows.Forms.Label();
            this.timerPanel = new System.Windows.Forms.Panel();
            this.lblTimer = new System.Windows.Forms.Label();
            this.button1Panel = new System.Windows.Forms.Panel();
            this.button2Panel = new System.Windows.Forms.Panel();
            this.button3Panel = new System.Windows.Forms.Panel();
            this.button4Panel = new System.Windows.Forms.Panel();
            this.progressTimer = new System.Windows.Forms.Timer();
            this.iaPanel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.contextPanel.SuspendLayout();
            this.timerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // iaPanel1
            // 
            this.iaPanel1.Controls.Add(this.lblTitle);
            this.iaPanel1.Controls.Add(this.lblMessage);
            this.iaPanel1.Location = new System.Drawing.Point(0, 0);
            this.iaPanel1.Name = "iaPanel1";
            this.iaPanel1.Size = new System.Drawing.Size(734, 90);
            this.iaPanel1.TabIndex = 0;
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI Light", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new System.Drawing.Point(83, 10);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(572, 32);
            this.lblTitle.TabIndex = 0;
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Segoe UI Light", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(83, 44);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(572, 44);
            this.lblMessage.TabIndex = 1;
            // 
            // lblRequest
            // 
            this.lblRequest.Location = new System.Drawing.Point(83, 92);
            this.lblRequest.Name = "lblRequest";
            this.lblRequest.Size = new System.Drawing.Size(572, 20);
            this.lblRequest.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblPin);
            this.groupBox1.Controls.Add(this.txtPin);
            this.groupBox1.Controls.Add(this.btnKeyboard);
            this.groupBox1.Location = new System.Drawing.Point(83, 114);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(572, 30);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.Visible = false;
            // 
            // lblPin
            // 
            this.lblPin.Location = new System.Drawing.Point(0, 6);
            this.lblPin.Name = "lblPin";
            this.lblPin.Size = new System.Drawing.Size(60, 20);
            this.lblPin.TabIndex = 0;
            this.lblPin.Text = "PIN";
            // 
            // txtPin
            // 
            this.txtPin.Location = new System.Drawing.Point(66, 4);
            this.txtPin.Name = "txtPin";
            this.txtPin.Size = new System.Drawing.Size(240, 20);
            this.txtPin.TabIndex = 1;
            this.txtPin.UseSystemPasswordChar = true;
            // 
            // btnKeyboard
            // 
            this.btnKeyboard.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnKeyboard.Location = new System.Drawing.Point(312, 2);
            this.btnKeyboard.Name = "btnKeyboard";
            this.btnKeyboard.Size = new System.Drawing.Size(75, 26);
            this.btnKeyboard.TabIndex = 2;
            this.btnKeyboard.Text = "Keyboard";
            this.btnKeyboard.Click += new System.EventHandler(this.btnKeyboard_Click);
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.lblStatus);
            this.contextPanel.Location = new System.Drawing.Point(83, 171);
            this.contextPanel.Name = "contextPanel";
            this.contextPanel.Size = new System.Drawing.Size(572, 168);
            this.contextPanel.TabIndex = 3;
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblStatus.ForeColor = System.Drawing.Color.Firebrick;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(572, 18);
            this.lblStatus.TabIndex = 0;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(83, 342);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(572, 14);
            this.progressBar.TabIndex = 4;
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(83, 358);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(572, 18);
            this.lblProgress.TabIndex = 5;
            // 
            // timerPanel
            // 
            this.timerPanel.Controls.Add(this.lblTimer);
            this.timerPanel.Location = new System.Drawing.Point(83, 146);
            this.timerPanel.Name = "timerPanel";
            this.timerPanel.Size = new System.Drawing.Size(572, 22);
            this.timerPanel.TabIndex = 6;
            // 
            // lblTimer
            // 
            this.lblTimer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblTimer.Name = "lblTimer";
            this.lblTimer.TabIndex = 0;
            // 
            // button1Panel
            // 
            this.button1Panel.Location = new System.Drawing.Point(83, 380);
            this.button1Panel.Name = "button1Panel";
            this.button1Panel.Size = new System.Drawing.Size(120, 46);
            this.button1Panel.TabIndex = 7;
            this.button1Panel.Visible = false;
            // 
            // button2Panel
            // 
            this.button2Panel.Location = new System.Drawing.Point(233, 380);
            this.button2Panel.Name = "button2Panel";
            this.button2Panel.Size = new System.Drawing.Size(120, 46);
            this.button2Panel.TabIndex = 8;
            this.button2Panel.Visible = false;
            // 
            // button3Panel
            // 
            this.button3Panel.Location = new System.Drawing.Point(383, 380);
            this.button3Panel.Name = "button3Panel";
            this.button3Panel.Size = new System.Drawing.Size(120, 46);
            this.button3Panel.TabIndex = 9;
            this.button3Panel.Visible = false;
            // 
            // button4Panel
            // 
            this.button4Panel.Location = new System.Drawing.Point(533, 380);
            this.button4Panel.Name = "button4Panel";
            this.button4Panel.Size = new System.Drawing.Size(120, 46);
            this.button4Panel.TabIndex = 10;
            this.button4Panel.Visible = false;
            // 
            // progressTimer
            // 
            this.progressTimer.Interval = 100;
            this.progressTimer.Tick += new System.EventHandler(this.progressTimer_Tick);
            // 
            // BaseForm
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Controls.Add(this.iaPanel1);
            this.Controls.Add(this.lblRequest);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.timerPanel);
            this.Controls.Add(this.contextPanel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.button1Panel);
            this.Controls.Add(this.button2Panel);
            this.Controls.Add(this.button3Panel);
            this.Controls.Add(this.button4Panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BaseForm";
            this.ShowInTaskbar = false;
            this.iaPanel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.contextPanel.ResumeLayout(false);
            this.timerPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
