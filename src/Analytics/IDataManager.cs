using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Analytics
{
    /// <summary>
    ///     The plugin that stores analysis results
    /// </summary>
    public interface IDataManager
    {
        /// <summary>
        ///     The saved results of the datatype whose timestamp lies from <paramref name="from" /> to
        ///     <paramref name="to" />, each with its stored id
        /// </summary>
        IAsyncEnumerable<(long, IDatatypeItem)> RetrieveSavedAnalysisDataWithIdsAsync(
            DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct);

        /// <summary>
        ///     The stored id of each result, in order
        /// </summary>
        IAsyncEnumerable<long> RetrieveAnalysisDataIdsAsync(
            DatatypeId datatypeId, IEnumerable<IDatatypeItem> items, CancellationToken ct);
    }
}
