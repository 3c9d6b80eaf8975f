namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// A key container on a card applet, by its name.
    /// </summary>
    public class KeyContainer
    {
        public KeyContainer(string containerId)
        {
            ContainerId = containerId;
        }

        public string ContainerId { get; }
    }
}
