namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    ///     How the data of a dependency is retrieved
    /// </summary>
    public enum RetrievalOptions
    {
        /// <summary>
        ///     A current sample, collected anew when the saved one is too old
        /// </summary>
        SavedCurrent,

        /// <summary>
        ///     Saved point-in-time samples within the time range
        /// </summary>
        SavedHistorical,

        /// <summary>
        ///     Saved interval samples within the time range
        /// </summary>
        SavedHistoricalFixed,

        /// <summary>
        ///     The samples of the most recent collections, up to the requested number
        /// </summary>
        SavedHistoricalCount,

        /// <summary>
        ///     All saved samples of the requested days
        /// </summary>
        SavedHistoricalDays,

        /// <summary>
        ///     The latest saved sample of each requested day
        /// </summary>
        SavedHistoricalDaily,

        /// <summary>
        ///     A newly collected sample
        /// </summary>
        LiveCollectInterval
    }
}
