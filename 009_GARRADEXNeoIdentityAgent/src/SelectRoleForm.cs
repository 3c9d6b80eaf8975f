/*
 * Shows the roles of the signed-in user and reports the user's choice to the presenter. The
 * constructor builds the list columns once, from the configured display type. UpdateRoleList then
 * fills one row per role, selects the first row and shows the form. OK, a double-click on the list
 * or Enter (the AcceptButton) calls presenter.RoleSelected, and the presenter reads SelectedRole.
 * Cancel, Escape (the CancelButton) and closing the window all call CancelRoleChange. The handlers
 * call the presenter without checking it, so AttachPresenter must run before the user can act.
 */
using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.NeoIdentityAgent.UI;
using NLog;
using IContainer = System.ComponentModel.IContainer;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    ///     Lists the roles of the user signed in, in the layout the settings choose, and hands the
    ///     one chosen to the presenter.
    /// </summary>
    public class SelectRoleForm : BaseForm, Core.Presentables.ISelectRoleForm, Core.IPresentable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private IRoleObserver presenter;
        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private ListView lvRoles;
        /// <summary>
        /// Read once in the constructor and passed to every RoleListViewItem, so each row's cells
        /// line up with the columns built here.
        /// </summary>
        private readonly RoleSelectionDisplayType displayType;

        public SelectRoleForm()
        {
            InitializeComponent();

            Text = UserInterfaceStrings.AppTitle;
            Title = "Select your role";

            // The integer setting is cast straight to the enum, so any value other than the two
            // columnised members falls to the single 530-pixel "Role" column.
            displayType = (RoleSelectionDisplayType)ConfigReader.Instance.GetInt32(ConfigurationKeys.RolesDisplayType);
            // This unnamed 24-pixel column comes first in every layout, ahead of the layout's own
            // columns.
            lvRoles.Columns.Add(string.Empty, 24);
            switch (displayType)
            {
                case RoleSelectionDisplayType.ColumnisedSimple:
                    lvRoles.Columns.Add("Organisation", 250);
                    lvRoles.Columns.Add("Code", 80);
                    lvRoles.Columns.Add("Position", 200);
                    break;
                case RoleSelectionDisplayType.ColumnisedFull:
                    lvRoles.Columns.Add("Organisation", 150);
                    lvRoles.Columns.Add("Code", 60);
                    lvRoles.Columns.Add("Position", 120);
                    lvRoles.Columns.Add("Staff group", 100);
                    lvRoles.Columns.Add("Staff sub-group", 100);
                    break;
                default:
                    lvRoles.Columns.Add("Role", 530);
                    break;
            }

            ApplyButton(btnOK, button1Panel);
            ApplyButton(btnCancel, button2Panel);
        }

        public string ViewName => ViewNames.RoleSelectionView;

        public bool IsVisible
        {
            get => Visible;
            set
            {
                // Setting the current value again does nothing, so the logging and the
                // bring-to-front steps run only on a real change.
                if (Visible == value)
                {
                    return;
                }

                Visible = value;

                if (!value)
                {
                    Logger.Info("SelectRoleForm - being hidden.");
                    return;
                }

                Logger.Info("SelectRoleForm - being set to be visible.");
                // TopMost, Activate, SetForegroundWindow and the focus on the list together put
                // the form in front and let the keyboard act on the roles at once.
                TopMost = true;
                Activate();
                Show();
                BringToFront();
                CenterOnPrimaryScreen();
                NativeMethods.SetForegroundWindow(Handle);
                lvRoles.Focus();
            }
        }

        /// <summary>
        /// Null when no row is selected. MultiSelect is off, so at most one row is selected, and
        /// the cast assumes its Tag holds an IJobRole.
        /// </summary>
        public IJobRole SelectedRole => lvRoles.SelectedItems.Count > 0 ? (IJobRole)lvRoles.SelectedItems[0].Tag : null;

        public void AttachPresenter(IRoleObserver presenter)
        {
            this.presenter = presenter;
        }

        public void UpdateRoleList(IJobRole[] roles)
        {
            // BeginUpdate and EndUpdate hold back redrawing while the list is rebuilt. Clear drops
            // the roles of any earlier call.
            lvRoles.BeginUpdate();
            lvRoles.Items.Clear();
            foreach (var role in roles)
            {
                lvRoles.Items.Add(new RoleListViewItem(role, displayType));
            }

            // With an empty array no row is selected, OK stays unusable, and the form is still
            // shown.
            if (lvRoles.Items.Count > 0)
            {
                // Selecting the first row raises SelectedIndexChanged, which enables OK, so Enter
                // alone picks the first role.
                lvRoles.Items[0].Selected = true;
            }

            lvRoles.EndUpdate();
            IsVisible = true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A double-click on empty space or Enter with nothing selected reaches here, and then
            // nothing is reported.
            if (SelectedRole != null)
            {
                presenter.RoleSelected();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            presenter.CancelRoleChange();
        }

        private void lvRoles_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = lvRoles.SelectedItems.Count > 0;
        }

        protected override void btnKeyboard_Click(object sender, EventArgs e)
        {
            // Only asks the presenter for the keyboard when BaseForm has shown the keyboard
            // button.
            if (isKeyboardButtonDisplayed)
            {
                presenter.ShowKeyboard();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // A user close (the title-bar button or Alt+F4) is cancelled and treated like Cancel,
            // so the form object survives and the presenter decides what follows.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                presenter.CancelRoleChange();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // The presenter check is needed because visibility can change before a presenter is
            // attached.
            if (!Visible && presenter != null)
            {
                presenter.HideKeyboard();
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
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lvRoles = new System.Windows.Forms.ListView();
            this.contextPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextPanel
            // 
            this.contextPanel.Controls.Add(this.lvRoles);
            // 
            // lvRoles
            // 
            this.lvRoles.FullRowSelect = true;
            this.lvRoles.HideSelection = false;
            this.lvRoles.Location = new System.Drawing.Point(0, 0);
            this.lvRoles.MultiSelect = false;
            this.lvRoles.Name = "lvRoles";
            this.lvRoles.ShowItemToolTips = true;
            this.lvRoles.Size = new System.Drawing.Size(572, 150);
            this.lvRoles.TabIndex = 0;
            this.lvRoles.View = System.Windows.Forms.View.Details;
            this.lvRoles.SelectedIndexChanged += new System.EventHandler(this.lvRoles_SelectedIndexChanged);
            this.lvRoles.DoubleClick += new System.EventHandler(this.btnOK_Click);
            // 
            // btnOK
            // 
            this.btnOK.Enabled = false;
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
            // SelectRoleForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(734, 436);
            this.Name = "SelectRoleForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.contextPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
