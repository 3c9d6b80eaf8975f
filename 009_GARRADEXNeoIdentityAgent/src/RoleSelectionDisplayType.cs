/*
 * Explicitly numbered layout choices for showing the role selection screen.
 */
namespace GARRADEX.NeoIdentityAgent
{
    internal enum RoleSelectionDisplayType
    {
        Traditional = 0,
        Improved = 1,
        ColumnisedSimple = 2,
        ColumnisedFull = 3
    }
}
