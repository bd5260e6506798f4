using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Common.PluginInterfaces.Analytics
{
    /// <summary>
    ///     Describes a datatype that an analysis produces
    /// </summary>
    public interface IAnalysisDatatypeMetadata : IDatatypeMetadata
    {
        string Name { get; }
    }
}
