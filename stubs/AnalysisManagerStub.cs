// Stand-in for the host's analysis manager plugin, which runs the daily analyses; the real one is another
// plugin of the host. This one runs the analysis function it is given and saves the results.
using Torritix.GalveVex.Analytics.AnalysisManager.Interfaces;
using Torritix.GalveVex.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Stubs
{
    /// <summary>
    ///     Stand-in for the analysis manager
    /// </summary>
    public class AnalysisManagerStub : IAnalysisManager
    {
        private readonly DataManagerStub _store;
        private readonly Func<DatatypeId, DateOnly, IEnumerable<IDatatypeItem>> _analyse;

        /// <param name="store">Where the results are saved</param>
        /// <param name="analyse">
        ///     Runs the analysis of a datatype for a day; it may throw InsufficientAnalyticsDependenciesException
        /// </param>
        public AnalysisManagerStub(DataManagerStub store, Func<DatatypeId, DateOnly, IEnumerable<IDatatypeItem>> analyse)
        {
            _store = store;
            _analyse = analyse;
        }

        /// <summary>
        ///     Runs the analysis for the day and saves each result at the day's local midnight
        /// </summary>
        public Task<IEnumerable<IDatatypeItem>> RunDailyAnalysisAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, DateOnly day, CancellationToken ct)
        {
            List<IDatatypeItem> results = [.. _analyse(datatypeId, day)];
            ct.ThrowIfCancellationRequested();

            var midnight = day.ToLocalMidnight(DateTimeOffset.Now.GetLocalUtcOffset());
            foreach (var result in results)
            {
                _store.Save(datatypeId, midnight, result);
            }

            return Task.FromResult<IEnumerable<IDatatypeItem>>(results);
        }
    }
}
