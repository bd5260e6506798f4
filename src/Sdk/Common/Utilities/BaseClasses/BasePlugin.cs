using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses
{
    /// <summary>
    ///     The base of every plugin: gives it the agent that hosts it and a log
    /// </summary>
    public abstract class BasePlugin
    {
        /// <summary>
        ///     The host agent; the host sets it before it creates plugins
        /// </summary>
        public static IAgent Agent { get; set; } = null!;

        protected readonly IAgent _agent;

        protected readonly IDtpLog _log;

        protected BasePlugin(string logId)
        {
            _agent = Agent;
            _log = new DtpLog(logId);
        }
    }
}
