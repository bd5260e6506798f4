namespace Torritix.GalveVex.Common
{
    /// <summary>
    ///     Where an aggregator finds the plugins that produce its metadata
    /// </summary>
    public enum PluginLoadBehavior
    {
        /// <summary>
        ///     The producers are the plugins that the agent loads
        /// </summary>
        Imported
    }
}
