using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telmevio.Common
{

    /// <summary>
    /// Plainly copies the readable properties of an instance of a base class to a new instance
    /// of a derived class, wherever the derived class declares a setter for the property
    /// </summary>
    public static class BaseToDerivedConverter
    {
        /// <summary>
        /// Static method to create a derived type with all readable instance property values of its base
        /// </summary>
        /// <typeparam name="TBase">The base type to take property values from</typeparam>
        /// <typeparam name="TDerived">The derived type to to take property values to</typeparam>
        /// <param name="tBase"></param>
        /// <returns>A new instance of TDerived</returns>
        public static TDerived ToDerived<TBase, TDerived>(TBase tBase)
            where TDerived: TBase, new()
        {
            BindingFlags bindings =
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic;

            return ToDerived<TBase, TDerived>(tBase, bindings);
        }

        /// <summary>
        /// Static method to create a derived type with all readable instance property values of its base
        /// </summary>
        /// <typeparam name="TBase">The base type to take property values from</typeparam>
        /// <typeparam name="TDerived">The derived type to to take property values to</typeparam>
        /// <param name="tBase"></param>
        /// <param name="propertiesToIgnore"></param>
        /// <returns>A new instance of TDerived</returns>
        public static TDerived ToDerived<TBase, TDerived>(TBase tBase, ICollection<string> propertiesToIgnore)
            where TDerived : TBase, new()
        {
            BindingFlags bindings =
                BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic;

            return ToDerived<TBase, TDerived>(tBase, bindings, propertiesToIgnore);
        }

        /// <summary>
        /// Static method to create a derived type with readable property values of its base.
        /// </summary>
        /// <typeparam name="TBase">The base type to take property values from</typeparam>
        /// <typeparam name="TDerived">The derived type to to take property values to</typeparam>
        /// <param name="tBase"></param>
        /// <param name="bindingFlags"></param>
        /// <returns>A new instance of TDerived</returns>
        /// <see cref="BindingFlags"/>
        public static TDerived ToDerived<TBase, TDerived>(TBase tBase, BindingFlags bindingFlags)
            where TDerived : TBase, new()
        {
            return ToDerived<TBase, TDerived>(tBase, bindingFlags, null);
        }

        /// <summary>
        /// Static method to create a derived type with readable property values of its base.
        /// </summary>
        /// <typeparam name="TBase">The base type to take property values from</typeparam>
        /// <typeparam name="TDerived">The derived type to to take property values to</typeparam>
        /// <param name="tBase"></param>
        /// <param name="bindingFlags"></param>
        /// <param name="propertiesToIgnore"></param>
        /// <returns>A new instance of TDerived</returns>
        /// <see cref="BindingFlags"/>
        public static TDerived ToDerived<TBase, TDerived>(TBase tBase, BindingFlags bindingFlags,
            ICollection<string> propertiesToIgnore)
            where TDerived : TBase, new()
        {
            // Only the source is checked, because the target is always created here through the
            // new() constraint.
            if (null == tBase)
            {
                throw new ArgumentNullException("tBase");
            }

            // Getters and setters found through NonPublic flags are only usable when their
            // accessors may be non-public too, so the same flag drives both lookups.
            bool allowNonPublic = (bindingFlags & BindingFlags.NonPublic) == BindingFlags.NonPublic;
            TDerived tDerived = new TDerived();
            // Properties are read from the declared TBase, so members that exist only on the
            // runtime type of tBase are not copied.
            IEnumerable<PropertyInfo> baseProps = typeof (TBase).GetProperties(bindingFlags);

            // Names in propertiesToIgnore are matched exactly as Contains compares them, and
            // properties without a usable getter are skipped before any lookup.
            foreach (PropertyInfo propBase in
                baseProps
                    .Where(
                        propBase => propertiesToIgnore == null || !propertiesToIgnore.Contains(propBase.Name))
                    .Where(
                        propBase => propBase.GetGetMethod(allowNonPublic) != null))
            {
                // The derived property must match by name, by exact property type and by an empty
                // index list; a same-named property of another type is not found and stays at its
                // default.
                PropertyInfo propDerived = typeof(TDerived)
                    .GetProperty(propBase.Name,
                        bindingFlags,
                        null,
                        propBase.PropertyType,
                        new Type[0],
                        null);

                if (propDerived == null)
                {
                    continue;
                }

                // Read-only properties on the derived type are skipped quietly instead of failing
                // the whole copy.
                if (propDerived.GetSetMethod(allowNonPublic) == null)
                {
                    continue;
                }

                // Indexers cannot be read without arguments, so they are never copied.
                if (propBase.GetIndexParameters().Length != 0 ||
                    propDerived.GetIndexParameters().Length != 0)
                {
                    continue;
                }

                // The value is assigned as it stands, so reference-typed values end up shared
                // between source and copy.
                propDerived.SetValue(tDerived, propBase.GetValue(tBase, null), null);
            }

            return tDerived;
        }
    }
}
