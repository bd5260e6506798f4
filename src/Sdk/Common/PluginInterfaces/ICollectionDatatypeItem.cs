using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>
    ///     An item of data produced by a collection
    /// </summary>
    public interface ICollectionDatatypeItem : IDatatypeItem
    {
        CollectionId CollectionId { get; }

        /// <summary>
        ///     When the collection started
        /// </summary>
        DateTimeOffset Timestamp { get; }

        /// <summary>
        ///     The time the item covers, or null for a point-in-time sample
        /// </summary>
        TimeSpan? Interval { get; }
    }
}
