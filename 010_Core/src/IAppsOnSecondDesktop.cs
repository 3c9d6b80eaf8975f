namespace Core
{
    /// <summary>
    /// The programs that run on the second desktop. Nothing starts one there yet, so it holds
    /// nothing beyond the desktop it was given.
    /// </summary>
    public interface IAppsOnSecondDesktop
    {
    }
}
