namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    public readonly record struct DatatypeId(Guid Value);
}
