namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    ///     A plugin that the agent starts when it loads it and stops when the agent stops
    /// </summary>
    public interface IControlledLifetime
    {
        void Start();

        void Stop();
    }
}
