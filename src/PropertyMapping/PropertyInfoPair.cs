using System.Reflection;

namespace PropertyMapping
{
    /// <summary>
    /// Maps the same properties between two object.
    /// </summary>
    internal class PropertyInfoPair
    {
        /// <summary>
        /// The PropertyInfo for the mapping source.
        /// </summary>
        public PropertyInfo Source { get; set; }

        /// <summary>
        /// The PropertyInfo for the mapping destination.
        /// </summary>
        public PropertyInfo Destination { get; set; }
    }
}
