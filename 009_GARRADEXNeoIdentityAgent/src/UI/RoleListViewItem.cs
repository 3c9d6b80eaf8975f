using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;

namespace GARRADEX.NeoIdentityAgent.UI
{
    /// <summary>
    /// A list view item which renders a simple legannd and a longer tooltip, to be displayed on role selection
    /// </summary>
    class RoleListViewItem : ListViewItem
    {
        /// <summary>
        /// Initializes a new role item to be displayed on the list view
        /// </summary>
        /// <param name="role">The role to be displayed</param>
        /// <param name="displayType">The way in which the role should be generated</param>
        internal RoleListViewItem(IJobRole role, RoleSelectionDisplayType displayType)
        {
            Tag = role;
            ImageIndex = 0;
            
            switch (displayType)
            {
                case RoleSelectionDisplayType.ColumnisedSimple:
                    SubItems.Add(role.Organisation);
                    SubItems.Add(role.OrganisationCode);
                    SubItems.Add(role.Position);
                    ToolTipText = string.Format("{0}, {1}", role.StaffGroup, role.StaffSubGroup);
                    break;
                case RoleSelectionDisplayType.ColumnisedFull:
                    SubItems.Add(role.Organisation);
                    SubItems.Add(role.OrganisationCode);
                    SubItems.Add(role.Position);
                    SubItems.Add(role.StaffGroup);
                    SubItems.Add(role.StaffSubGroup);
                    break;
                case RoleSelectionDisplayType.Improved:
                    SubItems.Add(string.Format("{0} (\"{1}\")", role.Organisation, role.Position));
                    ToolTipText = string.Format("{0}, {1}", role.StaffGroup, role.StaffSubGroup);
                    break;
                case RoleSelectionDisplayType.Traditional:
                    SubItems.Add(string.Format("{0}, {2}:{3}:{1}", role.Organisation, role.Position, role.StaffGroup, role.StaffSubGroup));
                    break;

            }
        }
    }
}
