using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;

namespace GARRADEX.NeoIdentityAgent.Views
{
    using Core.Presentables;

    public partial class VerificationForm : BaseForm, IVerificationForm
    {
        /// <summary>
        ///     Message bus that the presenter uses to talk to the views/forms
        /// </summary>
        private readonly IEventAggregator eventAggregator;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Member variable to keep track of the current presenter
        /// </summary>
        private IVerificationObserver presenter;

        /// <summary>
        ///     Public constructor that creates the class from both the main logic controller and
        ///     child forms.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator for the overall application.</param>
        public VerificationForm(IEventAggregator eventAggregator)
        {            
            this.InitializeComponent();

            // Removes the close button from this window
            // https://social.msdn.microsoft.com/Forums/vstudio/en-US/d81e73e8-f431-4687-867f-8d93e784a505/how-to-remove-close-button-in-c-form?forum=csharpgeneral
            IntPtr hMenu = NativeMethods.GetSystemMenu(this.Handle, false);
            int menuItemCount = NativeMethods.GetMenuItemCount(hMenu);
            
            NativeMethods.RemoveMenu(hMenu, menuItemCount - 1, NativeMethods.MF_BYPOSITION);

            this.eventAggregator = eventAggregator;

            // Hide the pin
            this.HidePIN();

            // Update the header
            this.Text = UserInterfaceStrings.AppTitle;

            // Add the button panel style
            this.ApplyButton(this.btnOkay, this.button1Panel);
            this.ApplyButton(this.btnLogout, this.button2Panel);
            this.ApplyButton(this.btnLockSession, this.button3Panel);            
        }

        #region IVerificationForm Interface

        private bool isReadingCard = false;

        /// <summary>
        ///     Sets whether or not we are reading the existence of a card.
        ///     This will also remove error messages that we are unable to detect
        ///     a card.
        /// </summary>
        public bool IsReadingCard
        {
            get { return this.isReadingCard; }
            set
            {
                if (this.isReadingCard != value)
                {
                    this.isReadingCard = value;
                    if (value == true)
                    {
                        this.SetProgress(1, "Checking Smartcard");
                    }
                    else
                    {
                        // Blank things out
                        this.SetProgress(0, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the name of the view. This is part of the IPresentable interface
        /// </summary>
        public string ViewName
        {
            get { return ViewNames.VerificationView; }
        }

        /// <summary>
        ///     Gets or sets the error message displayed by the form.
        /// </summary>
        public string ErrorMessage
        {
            get { return lblStatus.Text; }
            set { this.SetError(value); }
        }
 
        /// <summary>
        ///     Gets or sets the session status request
        /// </summary>
        public string SessionStatus
        {
            get { return lblRequest.Text; }
            set { this.SetRequest(value); }
        }

        public bool IsVisible
        {
            get { return this.Visible; }
            set
            {
                if (this.Visible != value)
                {
                    // Clear the pin first
                    this.ClearPIN();

                    if (value == true)
                    {
                        Logger.Info($"VerificationForm - being set to be visible.");
                        
                        // Set the button initial values
                        btnLockSession.Enabled = true;
                        btnLogout.Enabled = true;
                        btnOkay.Enabled = false;

                        // this has to be here as when in the VerificationForm the Entity Authentication screen 
                        // does not get focus
                        TopMost = true;
                        this.Activate();
                        this.Show();
                        this.BringToFront();

                        // Get the main form to the front
                        this.CenterOnPrimaryScreen();
                        NativeMethods.SetForegroundWindow(this.Handle);
                    }
                    else
                    {
                        Logger.Info($"VerificationForm - being hidden.");
                        
                        // Hide the keyboard when not visible
                        this.presenter.HideKeyboard();
                    }

                    // Update the form visibility
                    this.Visible = value;

                    // Get the pin box in focus
                    this.txtPin.Focus();
                }
            }
        }

        /// <summary>
        ///     Attaches the presenter to the form.
        /// </summary>
        /// <param name="presenter">The presenter acting on this form</param>
        public void AttachPresenter(IVerificationObserver presenter)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }

            this.presenter = presenter;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        ///     Click event handler for the OK button.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        private void btnOkay_Click(
            object sender,
            EventArgs e)
        {
            // Disable everything
            this.btnLogout.Enabled = false;
            this.btnLockSession.Enabled = false;
            this.btnOkay.Enabled = false;

            // Hide the keyboard
            this.presenter.HideKeyboard();

            // Then clear the pin so it's not accidentally seen
            this.ClearPIN();
        }

        /// <summary>
        ///     Click event handler for the cancel (logout) button.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        private void btnLogout_Click(
            object sender,
            EventArgs e)
        {
            this.ClearPIN();
            this.presenter.Logout();
        }

        /// <summary>
        ///     Tells the presenter to start the keyboard.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        // ReSharper disable once RedundantOverriddenMember
        protected override void btnKeyboard_Click(
            object sender,
            EventArgs e)
        {
            if (this.isKeyboardButtonDisplayed)
            {
                this.presenter.ShowKeyboard(this.Handle);
                this.txtPin.Focus();
            }
        }

        /// <summary>
        ///     Clears error messages when text entry box has text typed in.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        private void txtPin_TextChanged(object sender, EventArgs e)
        {
            if (this.txtPin.Text.Equals(string.Empty) == true) // Because this event happens on form load too...
            {
                this.btnOkay.Enabled = false;
            }
            else
            {
                this.SetError(string.Empty);
                this.btnOkay.Enabled = true;
            }
        }

        /// <summary>
        ///     Prevent the form from closing when the user tries to
        ///     The form may be capable of closing for other reasons.
        /// </summary>
        /// <param name="e">Arguements for the event.</param>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Code does handle the situation we have here, to allow it to continue as planned
            base.OnFormClosing(e);

            // However, if the cause of the forms being closed
            // is because the user has clicked a button to close window
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Then since all we can do, if we didn't say this was
                // being closed, is to tell the user that, then
                // we may as well close this entire session!
                this.presenter.Logout();
            }
        }

        /// <summary>
        ///     Makes sure the PIN field is in focus when the form is shown
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        private void VerificationForm_Shown(object sender, EventArgs e)
        {
            this.presenter.HideKeyboard();
            // Set the focus to the PIN box
            this.txtPin.Focus();
            // Make the OK button the default button
            this.AcceptButton = this.btnOkay;
        }

        /// <summary>
        ///     Gives the "pulse" update for the progress bar.
        /// </summary>
        protected override void PreProgressUpdateHook()
        {
            base.PreProgressUpdateHook();

            // Bouce the status bar around.
            int position = this.progressBar.Value;
            position += 5;
            if (position >= 100)
            {
                position = 1;
            }

            this.SetProgress(position, "Checking Smartcard");
        }

        /// <summary>
        ///     Click event handler for the cancel (lock) button.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Arguments for the event</param>
        private void btnLockSession_Click(object sender, EventArgs e)
        {
            this.presenter.LockSession();
        }

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            Logger.Info($"VerificationForm - Dispose.");
            
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
