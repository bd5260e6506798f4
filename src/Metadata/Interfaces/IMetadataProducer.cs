using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Metadata.Interfaces
{
    /// <summary>
    ///     A plugin whose metadata an aggregator gathers
    /// </summary>
    public interface IMetadataProducer<TMetadata> : IMetadataProvider<TMetadata>
    {
    }
}
