using System.Reflection;

using Torritix.GalveVex.Sdk.Common.PluginInterfaces;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    ///     Compares collection items by the value of one of their properties
    /// </summary>
    public class CollectionDatatypeItemComparer<TProperty> : IEqualityComparer<ICollectionDatatypeItem>
    {
        private readonly PropertyInfo _property;

        /// <param name="propertyName">The name of a property of <see cref="ICollectionDatatypeItem" /></param>
        public CollectionDatatypeItemComparer(string propertyName) =>
            _property = typeof(ICollectionDatatypeItem).GetProperty(propertyName)!;

        public bool Equals(ICollectionDatatypeItem? x, ICollectionDatatypeItem? y) =>
            EqualityComparer<TProperty?>.Default.Equals(ValueOf(x), ValueOf(y));

        public int GetHashCode(ICollectionDatatypeItem obj) => ValueOf(obj)?.GetHashCode() ?? 0;

        private TProperty? ValueOf(ICollectionDatatypeItem? item) =>
            item is null ? default : (TProperty?)_property.GetValue(item);
    }
}
