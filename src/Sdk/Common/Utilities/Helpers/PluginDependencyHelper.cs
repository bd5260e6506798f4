using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    ///     Watches the plugins of the given types that the agent holds or loads later, and records each
    ///     once it is Ready. It never calls back on the thread that creates it.
    /// </summary>
    public class PluginDependencyHelper
    {
        private readonly IDtpLog _log;
        private readonly Type[] _pluginTypes;
        private readonly Action<InitializationStateEventArgs> _onStateChanged;

        /// <summary>
        ///     The first Ready plugin of each type
        /// </summary>
        private readonly Dictionary<Type, object> _plugins = [];

        /// <param name="agent">The agent whose plugins are watched</param>
        /// <param name="log">The owner's log</param>
        /// <param name="pluginTypes">The types of the plugins to watch; other plugins are ignored</param>
        /// <param name="onStateChanged">Called with each state a watched plugin reports, after it is recorded</param>
        public PluginDependencyHelper(IAgent agent, IDtpLog log, IEnumerable<Type> pluginTypes,
            Action<InitializationStateEventArgs> onStateChanged)
        {
            _log = log;
            _pluginTypes = [.. pluginTypes];
            _onStateChanged = onStateChanged;

            agent.PluginLoaded += (sender, plugin) => _ = WatchAsync(plugin);
            // Each plugin is watched on its own, so one failing callback does not stop the rest
            _ = Task.Run(() =>
            {
                foreach (var plugin in agent.Plugins)
                {
                    _ = WatchAsync(plugin);
                }
            });
        }

        /// <summary>
        ///     The recorded plugin that is a <typeparamref name="T" />, else null
        /// </summary>
        public T? GetPlugin<T>() where T : class
        {
            lock (_plugins)
            {
                return _plugins.Values.OfType<T>().FirstOrDefault();
            }
        }

        private async Task WatchAsync(object plugin)
        {
            if (!_pluginTypes.Any(t => t.IsInstanceOfType(plugin)))
            {
                return;
            }

            if (plugin is IInitializationNotificationSupport support)
            {
                support.InitializationStateNotification += (_, e) => OnStateChanged(plugin, e);
                OnStateChanged(plugin, new InitializationStateEventArgs(await support.GetCurrentInitializationStateAsync()));
            }
            else
            {
                OnStateChanged(plugin, new InitializationStateEventArgs(InitializationState.Ready));
            }
        }

        private void OnStateChanged(object plugin, InitializationStateEventArgs e)
        {
            if (e.CurrentState == InitializationState.Ready)
            {
                lock (_plugins)
                {
                    foreach (var type in _pluginTypes.Where(t => t.IsInstanceOfType(plugin)))
                    {
                        _plugins.TryAdd(type, plugin);
                    }
                }

                _log.Debug($"Plugin {plugin.GetType().Name} is ready");
            }

            _onStateChanged(e);
        }
    }
}
