using Torritix.GalveVex.Common.PluginInterfaces.Instrumentation;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Common.PluginInterfaces.Analytics
{
    /// <summary>
    ///     A dependency sample and the retrieval option that produced it
    /// </summary>
    public record SampleData(IDatatypeItem Data, RetrievalOptions Flag);
}
