namespace Core
{
    /// <summary>
    /// The programs that run on the second desktop. No job of the first commit starts one there,
    /// so it holds nothing beyond the desktop it was given.
    /// </summary>
    public interface IAppsOnSecondDesktop
    {
    }
}
