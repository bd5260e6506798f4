namespace Torritix.GalveVex.Sdk.Exceptions
{
    /// <summary>
    ///     Thrown when a plugin is used before the plugins it depends on have been found
    /// </summary>
    public class PluginNotReadyException : Exception
    {
        public PluginNotReadyException(string message) : base(message)
        {
        }
    }
}
