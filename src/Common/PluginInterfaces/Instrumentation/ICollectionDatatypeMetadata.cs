using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    ///     Describes a datatype that is collected
    /// </summary>
    public interface ICollectionDatatypeMetadata : IDatatypeMetadata
    {
    }
}
