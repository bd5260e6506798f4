// Stand-in for the host's data manager plugins, which store collected data and analysis results; the
// real ones are other plugins of the host. This one keeps a single store in memory for both.
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Stubs
{
    /// <summary>
    ///     Stand-in for the instrumentation and analytics data managers: one store in memory
    /// </summary>
    public class DataManagerStub : Instrumentation.IDataManager, Analytics.IDataManager
    {
        private readonly List<(long Id, DatatypeId DatatypeId, DateTimeOffset Timestamp, IDatatypeItem Item)> _items = [];

        /// <summary>
        ///     Saves the item and returns its id
        /// </summary>
        public long Save(DatatypeId datatypeId, DateTimeOffset timestamp, IDatatypeItem item)
        {
            lock (_items)
            {
                _items.Add((_items.Count + 1, datatypeId, timestamp, item));
                return _items.Count;
            }
        }

        public IAsyncEnumerable<(long, ICollectionDatatypeItem)> RetrieveSavedCollectionDataWithIdsAsync(
            DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct) =>
            Retrieve<ICollectionDatatypeItem>(datatypeId, from, to, ct);

        public IAsyncEnumerable<long> RetrieveCollectionDataIdsAsync(
            DatatypeId datatypeId, IEnumerable<ICollectionDatatypeItem> items, CancellationToken ct) =>
            RetrieveIds(datatypeId, items, ct);

        public IAsyncEnumerable<(long, IDatatypeItem)> RetrieveSavedAnalysisDataWithIdsAsync(
            DatatypeId datatypeId, ItemId itemId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct) =>
            Retrieve<IDatatypeItem>(datatypeId, from, to, ct);

        public IAsyncEnumerable<long> RetrieveAnalysisDataIdsAsync(
            DatatypeId datatypeId, IEnumerable<IDatatypeItem> items, CancellationToken ct) =>
            RetrieveIds(datatypeId, items, ct);

        /// <summary>
        ///     The datatype's items saved with a timestamp from <paramref name="from" /> to <paramref name="to" />, in saved order
        /// </summary>
        private IAsyncEnumerable<(long, T)> Retrieve<T>(DatatypeId datatypeId, DateTimeOffset from, DateTimeOffset to, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            return Snapshot()
                .Where(x => x.DatatypeId == datatypeId && x.Timestamp >= from && x.Timestamp <= to)
                .Select(x => (x.Id, (T)x.Item))
                .ToAsyncEnumerable();
        }

        /// <summary>
        ///     The id under which each of the very items given was saved
        /// </summary>
        private IAsyncEnumerable<long> RetrieveIds(DatatypeId datatypeId, IEnumerable<IDatatypeItem> items, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            var saved = Snapshot();
            return items
                .Select(item => saved.First(x => x.DatatypeId == datatypeId && ReferenceEquals(x.Item, item)).Id)
                .ToAsyncEnumerable();
        }

        private List<(long Id, DatatypeId DatatypeId, DateTimeOffset Timestamp, IDatatypeItem Item)> Snapshot()
        {
            lock (_items)
            {
                return [.. _items];
            }
        }
    }
}
