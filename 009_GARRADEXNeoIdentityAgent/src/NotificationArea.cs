/*
 * Keeps the application's tray icon and its right-click menu, and passes menu choices to an
 * attached presenter. The form itself only hosts the icon. A balloon tip is set up through
 * NotificationType, NotificationTitle and NotificationMessage and then shown with
 * ShowNotification. IsLoggedIn switches the icon and the Log out entry. Exit disposes and clears
 * niState, so the balloon and login setters check for null and do nothing after that.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using NLog;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    public class NotificationArea : Form, Core.Presentables.INotificationArea, Core.IPresentable
    {
        private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private INotificationObserver presenter;
        private IContainer components;
        private ContextMenuStrip cmsNotificationMenuItems;
        private ToolStripMenuItem tsmStatus;
        private ToolStripMenuItem tsmLogOff;
        private ToolStripMenuItem tsmCache;
        private ToolStripMenuItem tsmExit;
        /// <summary>
        /// Set to null once Exit is chosen, after which the members that check for null do nothing.
        /// </summary>
        private NotifyIcon niState;

        public NotificationArea()
        {
            InitializeComponent();
            niState.Text = UserInterfaceStrings.TaskbarIconTooltip;
        }

        public string ViewName => ViewNames.NotificationAreaView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Hiding returns at once, while showing also pulls the host form to the top and
                // into the foreground.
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

        public ToolTipIcon NotificationType
        {
            get => niState.BalloonTipIcon;
            set
            {
                if (niState != null)
                {
                    niState.BalloonTipIcon = value;
                }
            }
        }

        public string NotificationTitle
        {
            get => niState.BalloonTipTitle;
            set
            {
                if (niState != null)
                {
                    niState.BalloonTipTitle = value;
                }
            }
        }

        public string NotificationMessage
        {
            get => niState.BalloonTipText;
            set
            {
                if (niState != null)
                {
                    niState.BalloonTipText = value;
                }
            }
        }

        /// <summary>
        /// Login state is not stored separately; the getter compares the current icon with the
        /// connected icon.
        /// </summary>
        public bool IsLoggedIn
        {
            get
            {
                if (niState.Icon.Equals(Resources.Icons.chip_connected_16))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    if (niState != null)
                    {
                        niState.Icon = Resources.Icons.chip_connected_16;
                        // The Log out entry is looked up by its name in the menu's items and is
                        // offered only while logged in.
                        cmsNotificationMenuItems.Items["tsmLogOff"].Visible = true;
                    }
                }
                else
                {
                    if (niState != null)
                    {
                        niState.Icon = Resources.Icons.chip_nc_16;
                        cmsNotificationMenuItems.Items["tsmLogOff"].Visible = false;
                    }
                }
            }
        }

        public void ShowNotification(int timeToShow)
        {
            if (niState != null)
            {
                // timeToShow is passed straight to ShowBalloonTip as its timeout in milliseconds.
                niState.ShowBalloonTip(timeToShow);
            }
        }

        public void AttachPresenter(INotificationObserver presenter)
        {
            this.presenter = presenter;
        }

        private void TsmLogOff_Click(object sender, EventArgs e)
        {
            presenter.UserWantsToLogOff();
        }

        private void TsmStatus_Click(object sender, EventArgs e)
        {
            presenter.UserWantsToViewStatus();
        }

        private void TsmExit_Click(object sender, EventArgs e)
        {
            Logger.Debug("NotificationArea.cs - TmsExit_Click starts.");

            // remove causes TrayIcon lingering after application close
            niState.Visible = false;
            // The icon is hidden and disposed before the presenter is told to exit, and the field
            // is cleared so that later setters skip it.
            niState.Dispose();
            niState = null;

            presenter.UserWantsToExitTheApplication();

            Logger.Debug("NotificationArea.cs - TmsExit_Click ends.");
        }

        private void tsmSettings_Click(object sender, EventArgs e)
        {
            presenter.UserWantsToViewSettings();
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
        /// Builds a menu of Status, Log out and Exit and attaches it to the tray icon, which starts
        /// visible. No icon image is set here, so the IsLoggedIn setter supplies it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmsNotificationMenuItems = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmLogOff = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmExit = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCache = new System.Windows.Forms.ToolStripMenuItem();
            this.niState = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmsNotificationMenuItems.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmsNotificationMenuItems
            // 
            this.cmsNotificationMenuItems.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmStatus,
            this.tsmLogOff,
            this.tsmExit});
            this.cmsNotificationMenuItems.Name = "cmsLogOff";
            this.cmsNotificationMenuItems.Size = new System.Drawing.Size(110, 70);
            this.cmsNotificationMenuItems.Text = "Log out";
            // 
            // tsmStatus
            // 
            this.tsmStatus.Name = "tsmStatus";
            this.tsmStatus.Size = new System.Drawing.Size(109, 22);
            this.tsmStatus.Text = "Status";
            this.tsmStatus.Click += new System.EventHandler(this.TsmStatus_Click);
            // 
            // tsmLogOff
            // 
            this.tsmLogOff.Name = "tsmLogOff";
            this.tsmLogOff.Size = new System.Drawing.Size(109, 22);
            this.tsmLogOff.Text = "Log out";
            this.tsmLogOff.Click += new System.EventHandler(this.TsmLogOff_Click);
            // 
            // tsmExit
            // 
            this.tsmExit.Name = "tsmExit";
            this.tsmExit.Size = new System.Drawing.Size(109, 22);
            this.tsmExit.Text = "Exit";
            this.tsmExit.Click += new System.EventHandler(this.TsmExit_Click);
            // 
            // tsmCache
            // 
            this.tsmCache.Name = "tsmCache";
            this.tsmCache.Size = new System.Drawing.Size(32, 19);
            // 
            // niState
            // 
            this.niState.ContextMenuStrip = this.cmsNotificationMenuItems;
            this.niState.Visible = true;
            // 
            // NotificationArea
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "NotificationArea";
            this.cmsNotificationMenuItems.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
