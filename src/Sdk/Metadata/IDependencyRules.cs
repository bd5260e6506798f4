namespace Torritix.GalveVex.Sdk.Metadata
{
    /// <summary>
    ///     The data a datatype depends on
    /// </summary>
    public interface IDependencyRules
    {
        IEnumerable<DependencyRule> DependencyRules { get; }
    }
}
