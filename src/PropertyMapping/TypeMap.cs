using System;
using System.Linq;

namespace PropertyMapping
{
    /// <summary>
    /// Represents a mapping from one type to other type.
    /// </summary>
    internal struct TypeMap
    {
        /// <summary>
        /// Creates a new instance of TypeMap.
        /// </summary>
        /// <param name="from">The source type.</param>
        /// <param name="to">The destination type.</param>
        public TypeMap(Type from, Type to)
            : this()
        {
            // As a dictionary key this struct compares both types, so the pair (A, B) is a
            // different entry from (B, A).
            From = from;
            To = to;
        }

        /// <summary>
        /// The Type to convert from.
        /// </summary>
        public Type From { get; private set; }

        /// <summary>
        /// THe type to convert to.
        /// </summary>
        public Type To { get; private set; }
    }
}
