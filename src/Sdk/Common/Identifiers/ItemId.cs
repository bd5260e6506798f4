namespace Torritix.GalveVex.Sdk.Common.Identifiers
{
    /// <summary>
    ///     Identifies an item within a datatype
    /// </summary>
    public readonly record struct ItemId(string Value)
    {
        /// <summary>
        ///     Every item of the datatype
        /// </summary>
        public static readonly ItemId All = new("*");
    }
}
