using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Instrumentation
{
    /// <summary>
    ///     The plugin that stores collected data
    /// </summary>
    public interface IDataManager
    {
        /// <summary>
        ///     The saved items of the datatype whose timestamp lies from <paramref name="from" /> to
        ///     <paramref name="to" />, each with its stored id
        /// </summary>
        IAsyncEnumerable<(long, ICollectionDatatypeItem)> RetrieveSavedCollectionDataWithIdsAsync(
            DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct);

        /// <summary>
        ///     The stored id of each item, in order
        /// </summary>
        IAsyncEnumerable<long> RetrieveCollectionDataIdsAsync(
            DatatypeId datatypeId, IEnumerable<ICollectionDatatypeItem> items, CancellationToken ct);
    }
}
