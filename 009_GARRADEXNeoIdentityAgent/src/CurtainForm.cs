/*
 * Covers the whole desktop with a borderless, topmost window whose visibility a presenter drives
 * through IsVisible. Setting it true stretches the form across all monitors and pulls it to the
 * foreground, while setting it false only hides it and logs. When the form closes, it tells the
 * attached presenter to exit.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Core.Presentables;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;

namespace GARRADEX.NeoIdentityAgent
{
    public class CurtainForm : Form, ICurtainForm
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private IContainer components;
        private ICurtainObserver presenter;

        public CurtainForm() => InitializeComponent();

        public void AttachPresenter(ICurtainObserver presenter) => this.presenter = presenter;

        public string ViewName => ViewNames.CurtainView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Setting the same value again returns early, so showing twice neither logs again
                // nor repeats the positioning.
                if (Visible == value)
                {
                    return;
                }

                Visible = value;

                if (value)
                {
                    Logger.Info("CurtainForm - being set to be visible.");

                    FormBorderStyle = FormBorderStyle.None; // Remove borders
                    ShowOnAllScreens(); // Ensure it spans all monitors
                    TopMost = true;
                    Activate();

                    Show();

                    BringToFront();
                    NativeMethods.SetForegroundWindow(Handle);
                }
                else
                {
                    Logger.Info("CurtainForm - being hidden.");
                }
            }
        }

        private void ShowOnAllScreens()
        {
            try
            {
                var virtualScreenX = SystemInformation.VirtualScreen.Left;
                var virtualScreenY = SystemInformation.VirtualScreen.Top;

                var virtualScreenWidth = SystemInformation.VirtualScreen.Width;
                var virtualScreenHeight = SystemInformation.VirtualScreen.Height;

                StartPosition = FormStartPosition.Manual; // Manually set the position
                // The form is the virtual screen plus 200 pixels each way; two 1920x1080 monitors
                // side by side give a 3840x1080 virtual screen and a 4040x1280 form.
                Size = new Size(virtualScreenWidth + 200, virtualScreenHeight + 200);
                // The virtual screen's Left and Top can be negative when a monitor sits left of or
                // above the primary one, so the origin comes from them rather than from zero.
                Location = new Point(virtualScreenX, virtualScreenY); // Cover all monitors
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// AttachPresenter must be called before the form closes, because presenter is used here
        /// without a null check.
        /// </summary>
        private void CurtainForm_FormClosed(object sender, FormClosedEventArgs e) => presenter.ExitTheApplication();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            // CurtainForm
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ActiveCaptionText;
            ClientSize = new Size(284, 261);
            Name = "CurtainForm";
            Text = "CurtainForm";
            FormClosed += CurtainForm_FormClosed;
            ResumeLayout(false);
        }
    }
}
