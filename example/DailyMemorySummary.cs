using Torritix.GalveVex.Common.PluginInterfaces.Analytics;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Example
{
    /// <summary>
    ///     An analysis datatype: the average working set of one day
    /// </summary>
    public class DailyMemorySummary : IDatatypeItem, IMetadataProvider<AnalysisDatatypeMetadata>
    {
        public static readonly DatatypeId Id = new(new Guid("9e0a4f3b-6d2c-4a18-b7e5-13c8d0f2a902"));

        public AnalysisDatatypeMetadata Metadata => new() { DatatypeId = Id, Name = "Daily memory summary" };

        public double? AverageWorkingSetBytes { get; init; }

        public bool IsEmpty() => AverageWorkingSetBytes is null;
    }
}
