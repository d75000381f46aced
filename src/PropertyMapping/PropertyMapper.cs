using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using PropertyMapping.DotNet35Ext;

namespace PropertyMapping
{
    /// <summary>
    /// Maps same properties between two objects.
    /// </summary>
    public class PropertyMapper
    {
        /// <summary>
        /// The dictionary with all the mappings to avoid doing reflection every time.
        /// </summary>
        private static Dictionary<TypeMap, IEnumerable<PropertyInfoPair>> _PROPERTIES_MAP = new Dictionary<TypeMap,IEnumerable<PropertyInfoPair>>();
        /// <summary>
        /// Guards the cache: every lookup and every creation of an entry takes it.
        /// </summary>
        private static object _LOCK = new object();

        /// <summary>
        /// Maps all the properties to the output object, creating and returning a new instance of TOutput.
        /// </summary>
        /// <typeparam name="TOutput">The type of the result of the conversion.</typeparam>
        /// <param name="input">The object to convert.</param>
        /// <returns>A new instance of TOutput.</returns>
        public static TOutput From<TOutput>(object input)
            where TOutput : new()
        {
            // For a reference type the default is null and a fresh instance is built below; a
            // value type keeps its default and skips construction.
            TOutput output = default(TOutput);

            // If the object is a value type, it cannot be null.
            if (object.ReferenceEquals(output, null))
            {
                output = new TOutput();
            }

            // A value type is boxed once here, so every property is set on the same copy.
            object boxed = output;

            // Matching uses the runtime types of both objects, so properties declared only on a
            // derived type still count.
            foreach (PropertyInfoPair p in FindSameProperties(input.GetType(), output.GetType()))
            {
                // Try to store the value of the property.
                p.Destination.SetValue(boxed, p.Source.GetValue(input));
            }

            return (TOutput)boxed;
        }

        /// <summary>
        /// Maps all the properties to the output object.
        /// </summary>
        /// <typeparam name="TInput">The input type.</typeparam>
        /// <typeparam name="TOutput">The output type.</typeparam>
        /// <param name="input">The input property values.</param>
        /// <param name="output">The output class to set the values.</param>
        public static void CopyTo<TInput, TOutput>(TInput input, TOutput output)
        {
            // A null destination means there is nothing to copy into, so the call does nothing.
            if (output == null)
            {
                return;
            }

            // With a null input there is no runtime type, so the declared TInput decides which
            // properties match.
            Type sourceType = input == null ? typeof(TInput) : input.GetType();
            Type destinationType = output.GetType();

            foreach (PropertyInfoPair p in FindSameProperties(sourceType, destinationType))
            {
                // A null input resets every matched destination property to its type's default,
                // e.g. an int becomes 0 and a string becomes null.
                object value = input == null ? GetDefaultValue(p.Source.PropertyType) : p.Source.GetValue(input);

                // Try to store the value of the property.
                p.Destination.SetValue(output, value);
            }
        }

        /// <summary>
        /// Returns the defalt value for a Type.
        /// </summary>
        /// <param name="t">The Type to check.</param>
        /// <returns>A new instance for the default value of a value type or null for a reference type.</returns>
        private static object GetDefaultValue(Type t)
        {
            // Activator on a value type gives its zeroed value, such as 0 for int or false for
            // bool.
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Generates property information and return a IEnumerable a list of same public properties names with areadable source, and same Type and writable destination.
        /// </summary>
        /// <param name="source">The source type.</param>
        /// <param name="destination">The destination type.</param>
        /// <returns>A list of same properties to use for mapping.</returns>
        private static IEnumerable<PropertyInfoPair> FindSameProperties(Type source, Type destination)
        {
            TypeMap map = new TypeMap(source, destination);

            IEnumerable<PropertyInfoPair> output;
            // The first check takes the lock too, as another thread may be adding to the cache.
            bool found;
            lock (_LOCK)
            {
                found = _PROPERTIES_MAP.TryGetValue(map, out output);
            }
            if (!found)
            {
                lock (_LOCK)
                {
                    // Checked again under the lock because another thread may have added the pair
                    // in the meantime; Dictionary.Add throws on a duplicate key.
                    if (!_PROPERTIES_MAP.TryGetValue(map, out output))
                    {
                        output = ParseSameProperties(map);
                        _PROPERTIES_MAP.Add(map, output);
                    }
                }
            }

            return output;
        }

        private static IEnumerable<PropertyInfoPair> ParseSameProperties(TypeMap map)
        {
            // Only readable source properties can supply values.
            var fromProperties = from prop 
                                 in map.From.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                 where prop.CanRead
                                 select prop;

            // Only writable destination properties can receive values.
            var toProperties = from prop 
                               in map.To.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                               where prop.CanWrite
                               select prop;

            // The anonymous-type key compares name and exact type by value, so int and int? or
            // differently cased names never pair up.
            var sames = from fromProp in fromProperties
                        join toProp in toProperties on new { Name = fromProp.Name, PropertyType = fromProp.PropertyType }
                                                    equals new { Name = toProp.Name, PropertyType = toProp.PropertyType }
                        select new PropertyInfoPair() 
                        { 
                            Source = fromProp,
                            Destination = toProp
                        };
            return sames;
        }
    }
}
