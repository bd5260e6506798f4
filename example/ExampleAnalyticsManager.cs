using Torritix.GalveVex.Analytics;
using Torritix.GalveVex.Analytics.AnalysisManager.Interfaces;
using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Metadata.Interfaces;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Example
{
    /// <summary>
    ///     An analytics manager that scores how complete the dependencies of a datatype are
    /// </summary>
    public class ExampleAnalyticsManager : BaseAnalyticsManager<IMetadataProducer<AnalysisDatatypeMetadata>, AnalysisDatatypeMetadata>
    {
        private readonly IAnalysisManager _analysisManager;

        public ExampleAnalyticsManager(IAnalysisManager analysisManager) : base(nameof(ExampleAnalyticsManager)) =>
            _analysisManager = analysisManager;

        protected override IAnalysisManager GetAnalysisManager() => _analysisManager;

        /// <summary>
        ///     Gathers the samples the rules ask for over the range and scores them from 0 to 1
        /// </summary>
        /// <returns>The score, and the samples of each datatype</returns>
        public async Task<(double Score, Dictionary<Type, List<SampleData>> Samples)> ScoreAsync(
            IDependencyRules rules, DateTimeOffset from, DateTimeOffset to, CancellationToken ct)
        {
            ValidateTimeParameters(from, to, _log);
            using var source = LinkToken(ct);
            var samples = (await GetDependencySamplesAsync(rules, from, to, source.Token)).ToDictionary(x => x.Key.Item1, x => x.Value);
            return (ComputeScore(rules, from, to, samples),
                samples.ToDictionary(x => x.Key, x => x.Value.Select(s => s.ToSampleData()).ToList()));
        }
    }
}
