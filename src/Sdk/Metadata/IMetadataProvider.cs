namespace Torritix.GalveVex.Sdk.Metadata
{
    /// <summary>
    ///     Something that carries metadata, such as a datatype or a plugin
    /// </summary>
    public interface IMetadataProvider<out T>
    {
        T Metadata { get; }
    }
}
