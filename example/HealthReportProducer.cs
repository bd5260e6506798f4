using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Metadata.Interfaces;

namespace Torritix.GalveVex.Example
{
    /// <summary>
    ///     A plugin that produces a health report, which depends on memory samples and their daily summaries
    /// </summary>
    public class HealthReportProducer : IMetadataProducer<AnalysisDatatypeMetadata>
    {
        public AnalysisDatatypeMetadata Metadata { get; } = new()
        {
            DatatypeId = new(new Guid("c3f8e2d1-7a4b-4e90-8c61-5d2b9a7f1e03")),
            Name = "Health report",
            DependencyRules =
            [
                new CollectionDependencyRule
                {
                    DatatypeType = typeof(MemorySample), RetrievalOptions = RetrievalOptions.SavedHistorical, MinimumRequiredSamples = 8
                },
                new CollectionDependencyRule { DatatypeType = typeof(MemorySample), RetrievalOptions = RetrievalOptions.SavedHistoricalFixed },
                new CollectionDependencyRule
                {
                    DatatypeType = typeof(MemorySample), RetrievalOptions = RetrievalOptions.SavedCurrent, MinimumRequiredSamples = 1
                },
                new AnalysisDependencyRule { DatatypeType = typeof(DailyMemorySummary), RetrievalOptions = RetrievalOptions.SavedHistoricalDaily }
            ]
        };
    }
}
