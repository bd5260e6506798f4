using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;

namespace Torritix.GalveVex.Sdk.Metadata
{
    /// <summary>
    ///     One datatype that another depends on, and how its data is retrieved
    /// </summary>
    public abstract class DependencyRule
    {
        /// <summary>
        ///     The class of the datatype depended on
        /// </summary>
        public required Type DatatypeType { get; init; }

        public RetrievalOptions RetrievalOptions { get; init; }

        /// <summary>
        ///     The number of days of data, or -1 when the days come from the time range
        /// </summary>
        public int DaysRequested { get; init; } = -1;

        /// <summary>
        ///     The rule in its non-generic form; the rules here have no generic form
        /// </summary>
        public DependencyRule AsNonGeneric() => this;
    }
}
