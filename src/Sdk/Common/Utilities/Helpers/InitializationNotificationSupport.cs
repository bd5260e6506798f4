using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    ///     Keeps a plugin's initialization state: Initializing until it is signalled once, then Ready
    /// </summary>
    public class InitializationNotificationSupport : IInitializationNotificationSupport
    {
        private readonly object _owner;
        private readonly IDtpLog _log;
        private readonly Func<bool>[] _conditions;
        private int _ready;

        /// <param name="owner">The sender of the notification</param>
        /// <param name="log">The owner's log</param>
        /// <param name="conditions">What must hold before the owner is ready</param>
        public InitializationNotificationSupport(object owner, IDtpLog log, IEnumerable<Func<bool>> conditions)
        {
            _owner = owner;
            _log = log;
            _conditions = [.. conditions];
        }

        /// <inheritdoc />
        public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        /// <inheritdoc />
        public ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>
            new(Volatile.Read(ref _ready) == 1 ? InitializationState.Ready : InitializationState.Initializing);

        /// <summary>
        ///     True when every condition holds
        /// </summary>
        public bool InitializationConditionsMet() => _conditions.All(c => c());

        /// <summary>
        ///     Turns Ready and raises the notification, on the first call only
        /// </summary>
        public void SignalInitialization()
        {
            if (Interlocked.Exchange(ref _ready, 1) == 1)
            {
                return;
            }

            _log.Debug("Initialization complete");
            InitializationStateNotification.SafeInvoke(_owner, new InitializationStateEventArgs(InitializationState.Ready));
        }
    }
}
