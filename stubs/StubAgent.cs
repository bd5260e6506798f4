// Stand-in for the host agent, which loads, starts and stops the plugins; the real host is not part of
// this project. It keeps the plugins in memory.
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;

namespace Torritix.GalveVex.Stubs
{
    /// <summary>
    ///     Stand-in for the host agent
    /// </summary>
    public class StubAgent : IAgent
    {
        private readonly List<object> _plugins = [];

        public IReadOnlyCollection<object> Plugins
        {
            get
            {
                lock (_plugins)
                {
                    return [.. _plugins];
                }
            }
        }

        public event EventHandler<object>? PluginLoaded;

        /// <summary>
        ///     Keeps the plugin, starts it if it has a controlled lifetime, then announces it
        /// </summary>
        public void Load(object plugin)
        {
            lock (_plugins)
            {
                _plugins.Add(plugin);
            }

            (plugin as IControlledLifetime)?.Start();
            PluginLoaded.SafeInvoke(this, plugin);
        }

        /// <summary>
        ///     Stops each plugin that has a controlled lifetime
        /// </summary>
        public void Stop()
        {
            foreach (var plugin in Plugins.OfType<IControlledLifetime>())
            {
                plugin.Stop();
            }
        }
    }
}
