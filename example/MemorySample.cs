using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Example
{
    /// <summary>
    ///     A collected datatype: the working set of the process, at an instant or over an interval
    /// </summary>
    public class MemorySample : ICollectionDatatypeItem, IMetadataProvider<CollectionDatatypeMetadata>
    {
        public static readonly DatatypeId Id = new(new Guid("5b1d7c1e-0f64-4c57-9d36-2f1c4b8e6a01"));

        public CollectionDatatypeMetadata Metadata => new() { DatatypeId = Id };

        public CollectionId CollectionId { get; init; } = new(Guid.NewGuid());

        public DateTimeOffset Timestamp { get; init; }

        public TimeSpan? Interval { get; init; }

        public long? WorkingSetBytes { get; init; }

        public bool IsEmpty() => WorkingSetBytes is null;
    }
}
