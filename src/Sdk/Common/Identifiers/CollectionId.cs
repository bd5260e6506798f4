namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    public readonly record struct CollectionId(Guid Value);
}
