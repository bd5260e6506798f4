using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Analytics
{
    public abstract partial class BaseAnalyticsManager<TPlugin, TMetadata> : IControlledLifetime
    {
        /// <inheritdoc />
        void IControlledLifetime.Start() => OnStart();

        /// <inheritdoc />
        void IControlledLifetime.Stop() => OnStop();

        /// <summary>
        ///     SavedHistoricalFixed reads only items with an Interval, SavedHistorical only items without one
        /// </summary>
        private static bool IsRetrievable((long, ICollectionDatatypeItem) item, RetrievalOptions options) =>
            options switch
            {
                RetrievalOptions.SavedHistoricalFixed => item.Item2.Interval is not null,
                RetrievalOptions.SavedHistorical => item.Item2.Interval is null,
                _ => true
            };
    }
}
