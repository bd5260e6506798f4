using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    ///     A dependency on a collected datatype
    /// </summary>
    public class CollectionDependencyRule : DependencyRule
    {
        /// <summary>
        ///     The distinct collections needed for a full score of a SavedCurrent or SavedHistorical rule
        /// </summary>
        public int MinimumRequiredSamples { get; init; }

        /// <summary>
        ///     The number of most recent collections a SavedHistoricalCount rule asks for
        /// </summary>
        public int SamplesRequested { get; init; }

        /// <summary>
        ///     The greatest age of a current sample
        /// </summary>
        public DependencyAge MaxAge { get; init; } = DependencyAge.Auto;

        public bool NeedsHistoricalRetrieval => RetrievalOptions is RetrievalOptions.SavedHistorical
            or RetrievalOptions.SavedHistoricalFixed or RetrievalOptions.SavedHistoricalCount
            or RetrievalOptions.SavedHistoricalDays or RetrievalOptions.SavedHistoricalDaily;

        public bool NeedsCurrentRetrieval => RetrievalOptions == RetrievalOptions.SavedCurrent;

        public bool ShouldSubscribe => RetrievalOptions == RetrievalOptions.LiveCollectInterval;
    }
}
