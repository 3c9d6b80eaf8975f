namespace GARRADEX.NeoCrossCutter
{
    /// <summary>
    /// Specifies the thread that the event handler should execute on.
    /// </summary>
    public enum ThreadOption
    {
        /// <summary>
        /// Event handler is called directly from Publish call.
        /// </summary>
        PublisherThread,

        /// <summary>
        /// Event handler is called in user interface thread.
        /// </summary>
        UIThread,

        /// <summary>
        /// Event handler is called in a background thread.
        /// </summary>
        BackgroundThread
    }
}
