namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    /// <summary>
    ///     Identifies the component that makes a request
    /// </summary>
    public readonly record struct ClientAppId(Guid Value)
    {
        public ClientAppId(string value) : this(Guid.Parse(value))
        {
        }
    }
}
