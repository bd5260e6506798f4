using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Common.PluginInterfaces.Analytics
{
    /// <summary>
    ///     A dependency on the results of a daily analysis
    /// </summary>
    public class AnalysisDependencyRule : DependencyRule
    {
    }
}
