using System.Reflection;

namespace PropertyMapping.DotNet35Ext
{
    /// <summary>
    /// Extension methods that offer the PropertyInfo overloads of .NET 4.5 without the null index arguments.
    /// </summary>
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// Sets the value of the property in the specified object.
        /// </summary>
        /// <param name="info">The <see cref="PropertyInfo"/> instance.</param>
        /// <param name="obj">The instance object.</param>
        /// <param name="value">The new property value for obj.</param>
        public static void SetValue(this PropertyInfo info, object obj, object value)
        {
            // A null index argument is what a non-indexed property expects. On frameworks that
            // have a two-argument instance overload, C# picks that overload instead of this
            // extension.
            info.SetValue(obj, value, null);
        }

        /// <summary>
        /// Gets the property from the object specified.
        /// </summary>
        /// <param name="info">The <see cref="PropertyInfo"/> instance.</param>
        /// <param name="obj">The instance object.</param>
        /// <returns>The property value for obj.</returns>
        public static object GetValue(this PropertyInfo info, object obj)
        {
            // Passes null as the index, so only non-indexed properties are read this way; an
            // indexer needs its index arguments.
            return info.GetValue(obj, null);
        }
    }
}
