namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    ///     A plugin that reports when it has finished initializing
    /// </summary>
    public interface IInitializationNotificationSupport
    {
        /// <summary>
        ///     Raised when the initialization state changes
        /// </summary>
        event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

        ValueTask<InitializationState> GetCurrentInitializationStateAsync();
    }
}
