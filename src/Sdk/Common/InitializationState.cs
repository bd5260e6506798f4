namespace Torritix.GalveVex.Sdk.Common
{
    /// <summary>
    ///     The initialization state of a plugin
    /// </summary>
    public enum InitializationState
    {
        Initializing,
        Ready
    }
}
