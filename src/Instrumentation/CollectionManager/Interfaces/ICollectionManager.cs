using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces
{
    /// <summary>
    ///     The plugin that collects current data
    /// </summary>
    public interface ICollectionManager
    {
        /// <summary>
        ///     A sample no older than the collection manager's default age, collected anew when needed;
        ///     null when nothing is collected
        /// </summary>
        Task<IEnumerable<ICollectionDatatypeItem>?> CollectDatatypeUsingDefaultAgeAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct);

        /// <summary>
        ///     A sample no older than <paramref name="maxAge" />, collected anew when needed; null when
        ///     nothing is collected
        /// </summary>
        Task<IEnumerable<ICollectionDatatypeItem>?> CollectDatatypeAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, TimeSpan maxAge, CancellationToken ct);
    }
}
