// Stand-in for the host's collection manager plugin, which collects current data from the machine; the
// real one is another plugin of the host. This one reuses a saved sample that is young enough, or else
// collects one through the function it is given and saves it.
using Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Stubs
{
    /// <summary>
    ///     Stand-in for the collection manager
    /// </summary>
    public class CollectionManagerStub : ICollectionManager
    {
        private readonly DataManagerStub _store;
        private readonly TimeSpan _defaultAge;
        private readonly Func<DatatypeId, ICollectionDatatypeItem?> _collect;

        /// <param name="store">Where collected samples are saved and looked up</param>
        /// <param name="defaultAge">The greatest age of a reused sample when no age is asked for</param>
        /// <param name="collect">Collects a sample of the datatype now, or returns null</param>
        public CollectionManagerStub(DataManagerStub store, TimeSpan defaultAge, Func<DatatypeId, ICollectionDatatypeItem?> collect)
        {
            _store = store;
            _defaultAge = defaultAge;
            _collect = collect;
        }

        public Task<IEnumerable<ICollectionDatatypeItem>?> CollectDatatypeUsingDefaultAgeAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, CancellationToken ct) =>
            CollectDatatypeAsync(appId, datatypeId, itemId, _defaultAge, ct);

        /// <summary>
        ///     The newest saved sample when it is no older than <paramref name="maxAge" />, else one collected and saved now
        /// </summary>
        public async Task<IEnumerable<ICollectionDatatypeItem>?> CollectDatatypeAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, TimeSpan maxAge, CancellationToken ct)
        {
            var now = DateTimeOffset.Now;
            var (_, newest) = await _store.RetrieveSavedCollectionDataWithIdsAsync(datatypeId, itemId, now - maxAge, now, ct)
                .OrderByDescending(x => x.Item2.Timestamp)
                .FirstOrDefaultAsync(ct);
            if (newest is not null)
            {
                return [newest];
            }

            var collected = _collect(datatypeId);
            if (collected is null)
            {
                return null;
            }

            _store.Save(datatypeId, collected.Timestamp, collected);
            return [collected];
        }
    }
}
