using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Common.PluginInterfaces.Analytics
{
    /// <summary>
    ///     Describes a datatype that an analysis produces, and the data it depends on
    /// </summary>
    public class AnalysisDatatypeMetadata : IAnalysisDatatypeMetadata, IDependencyRules
    {
        public DatatypeId DatatypeId { get; init; }

        public string Name { get; init; } = "";

        public IEnumerable<DependencyRule> DependencyRules { get; init; } = [];
    }
}
