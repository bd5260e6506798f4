namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>
    ///     The greatest age a collected dependency may have; null means the collection manager's default
    /// </summary>
    public readonly record struct DependencyAge(TimeSpan? MaxAge)
    {
        /// <summary>
        ///     The collection manager's default age
        /// </summary>
        public static readonly DependencyAge Auto = new(null);

        public static explicit operator TimeSpan(DependencyAge age) => age.MaxAge!.Value;
    }
}
