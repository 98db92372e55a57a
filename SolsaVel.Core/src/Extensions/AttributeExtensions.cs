using System;
using System.Linq;

namespace SolsaVel.Core.Extensions
{
    public static class AttributeExtensions
    {
        /// <summary>
        /// Returns the first attribute of type TAttribute, and returns the value in the given function
        /// </summary>
        /// <returns>The attribute value.</returns>
        /// <param name="type">Type.</param>
        /// <param name="valueSelector">Value selector.</param>
        /// <typeparam name="TAttribute">The 1st type parameter.</typeparam>
        /// <typeparam name="TValue">The 2nd type parameter.</typeparam>
        public static TValue GetAttributeValue<TAttribute, TValue>(this Type type, Func<TAttribute, TValue> valueSelector)
        where TAttribute : Attribute
        {
            // Inherited attributes are included. If several match, only the first returned is
            // used.
            var attribute = type.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;
            if (attribute != null)
            {
                return valueSelector(attribute);
            }

            // When no attribute is found the selector is never called, and the result cannot be
            // told apart from a selector that returned the default.
            return default(TValue);
        }
    }
}
