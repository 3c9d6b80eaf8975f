/*
 * Shows a fixed table of eleven label and value rows, built in InitializeComponent. Each
 * write-only property writes its text into the value column of one row, chosen by a hard-coded
 * index. Close, Enter and Escape (both mapped to btnClose) and the window's close box all call
 * presenter.Close. A user close is cancelled, so the form object stays alive for the next time it
 * is shown.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     Shows the state of the session: who is signed in, in which role and until when, the
    ///     version, and in mobility mode the time left before each re-verification.
    /// </summary>
    public class StatusForm : Form, Core.Presentables.IStatusForm, Core.IPresentable
    {
        private IStatusObserver presenter;
        private IContainer components;
        private ListView lvStatus;
        private ColumnHeader chItem;
        private ColumnHeader chValue;
        private Button btnClose;

        public StatusForm()
        {
            InitializeComponent();
            Text = UserInterfaceStrings.AppTitle;
        }

        public string ViewName => ViewNames.StatusView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // This setter has no check for an unchanged value, so setting true on a visible
                // form repeats the bring-to-front steps.
                Visible = value;
                if (!value)
                {
                    return;
                }

                TopMost = true;
                Activate();
                Show();
                BringToFront();
                NativeMethods.SetForegroundWindow(Handle);
            }
        }

        /// <summary>
        /// These indices must match the order of the items in InitializeComponent, where Role is
        /// index 2 and "Smartcard removed at" is 10. Reordering either list puts values beside the
        /// wrong labels.
        /// </summary>
        public string Status { set => SetValue(0, value); }
        public string Username { set => SetValue(1, value); }
        public string Role { set => SetValue(2, value); }
        public string Organisation { set => SetValue(3, value); }
        public string LogonTime { set => SetValue(4, value); }
        public string ExpiryTime { set => SetValue(5, value); }
        public string Version { set => SetValue(6, value); }
        public string IdleRequiredIn { set => SetValue(7, value); }
        public string OneFactorRequiredIn { set => SetValue(8, value); }
        public string TwoFactorRequiredIn { set => SetValue(9, value); }
        public string SmartCardRemovedTime { set => SetValue(10, value); }

        public void AttachPresenter(IStatusObserver presenter)
        {
            this.presenter = presenter;
        }

        private void SetValue(int row, string value)
        {
            // SubItems[1] is the value column. An index above 10 has no row and throws
            // ArgumentOutOfRangeException.
            lvStatus.Items[row].SubItems[1].Text = value;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            presenter.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // The close is cancelled so the form is not destroyed, and the presenter handles it as
            // if Close had been pressed.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                presenter.Close();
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
            this.lvStatus = new System.Windows.Forms.ListView();
            this.chItem = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvStatus
            // 
            this.lvStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chItem,
            this.chValue});
            this.lvStatus.FullRowSelect = true;
            this.lvStatus.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvStatus.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            new System.Windows.Forms.ListViewItem(new string[] { "Status", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "User", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Role", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Organisation", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Logged on", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Session expires", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Version", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Idle re-verification in", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Card re-verification in", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Card and PIN re-verification in", "" }),
            new System.Windows.Forms.ListViewItem(new string[] { "Smartcard removed at", "" })});
            this.lvStatus.Location = new System.Drawing.Point(12, 12);
            this.lvStatus.Name = "lvStatus";
            this.lvStatus.Size = new System.Drawing.Size(510, 230);
            this.lvStatus.TabIndex = 0;
            this.lvStatus.View = System.Windows.Forms.View.Details;
            // 
            // chItem
            // 
            this.chItem.Width = 200;
            // 
            // chValue
            // 
            this.chValue.Width = 300;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(422, 252);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 30);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // StatusForm
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(534, 294);
            this.Controls.Add(this.lvStatus);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StatusForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
