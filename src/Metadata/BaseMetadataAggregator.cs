using Torritix.GalveVex.Common;
using Torritix.GalveVex.Metadata.Interfaces;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Metadata
{
    /// <summary>
    ///     Gathers the plugins that produce metadata; Ready once it has taken the first of them
    /// </summary>
    public abstract class BaseMetadataAggregator<TPlugin, TMetadata> : BasePlugin
        where TPlugin : IMetadataProducer<TMetadata>
        where TMetadata : IDatatypeMetadata
    {
        /// <summary>
        ///     The producers taken so far; Ready once it holds one
        /// </summary>
        private readonly List<TPlugin> _startedPlugins = [];

        /// <param name="logId">The log id</param>
        /// <param name="loadBehavior">Imported: the producers are the plugins that the agent loads</param>
        protected BaseMetadataAggregator(string logId, PluginLoadBehavior loadBehavior) : base(logId)
        {
            _agent.PluginLoaded += (_, plugin) => Take(plugin);
            _ = Task.Run(() =>
            {
                foreach (var plugin in _agent.Plugins)
                {
                    Take(plugin);
                }
            });
        }

        /// <summary>
        ///     The producers taken so far
        /// </summary>
        protected IEnumerable<TPlugin>? StartedPlugins
        {
            get
            {
                lock (_startedPlugins)
                {
                    return [.. _startedPlugins];
                }
            }
        }

        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        public ValueTask<InitializationState> GetCurrentInitializationStateAsync()
        {
            lock (_startedPlugins)
            {
                return new(_startedPlugins.Count > 0 ? InitializationState.Ready : InitializationState.Initializing);
            }
        }

        /// <summary>
        ///     Takes the plugin once if it is a producer, and turns Ready with the first
        /// </summary>
        private void Take(object plugin)
        {
            lock (_startedPlugins)
            {
                if (plugin is not TPlugin producer || _startedPlugins.Contains(producer))
                {
                    return;
                }

                _startedPlugins.Add(producer);
                if (_startedPlugins.Count > 1)
                {
                    return;
                }
            }

            _log.Debug("Found the first metadata producer");
            InitializationStateNotification.SafeInvoke(this, new InitializationStateEventArgs(InitializationState.Ready));
        }
    }
}
