using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Analytics.AnalysisManager.Interfaces
{
    /// <summary>
    ///     The plugin that runs analyses
    /// </summary>
    public interface IAnalysisManager
    {
        /// <summary>
        ///     Runs the analysis of the datatype for one day and returns its results
        /// </summary>
        /// <exception cref="Exceptions.InsufficientAnalyticsDependenciesException">
        ///     The day's own dependencies fall short
        /// </exception>
        Task<IEnumerable<IDatatypeItem>> RunDailyAnalysisAsync(
            ClientAppId appId, DatatypeId datatypeId, ItemId itemId, DateOnly day, CancellationToken ct);
    }
}
