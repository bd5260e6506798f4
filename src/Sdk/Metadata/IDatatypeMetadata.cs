using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Sdk.Metadata
{
    /// <summary>
    ///     Describes a datatype
    /// </summary>
    public interface IDatatypeMetadata
    {
        DatatypeId DatatypeId { get; }
    }
}
