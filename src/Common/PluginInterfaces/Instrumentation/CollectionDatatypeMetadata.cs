using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    ///     Describes a datatype that is collected
    /// </summary>
    public class CollectionDatatypeMetadata : ICollectionDatatypeMetadata
    {
        public DatatypeId DatatypeId { get; init; }
    }
}
