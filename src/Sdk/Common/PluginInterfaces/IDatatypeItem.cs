namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    ///     One item of data of a datatype
    /// </summary>
    public interface IDatatypeItem
    {
        /// <summary>
        ///     True when the item holds no value
        /// </summary>
        bool IsEmpty();
    }
}
