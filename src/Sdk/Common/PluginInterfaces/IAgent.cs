namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    ///     The host program that loads and starts the plugins
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        ///     The plugins loaded so far
        /// </summary>
        IReadOnlyCollection<object> Plugins { get; }

        /// <summary>
        ///     Raised with the plugin that has just been loaded
        /// </summary>
        event EventHandler<object>? PluginLoaded;
    }
}
