namespace PrivaVia.Product.F2.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Base for records compared by property values; Equals and GetHashCode are both value-based,
    /// so equal instances hash the same.
    /// </summary>
    [Serializable]
    [ProtoBuf.ProtoContract]
    public abstract class GenericBase
    {
        private static readonly ConcurrentDictionary<Type, object> GeneratedCopyMethods =
          new ConcurrentDictionary<Type, object>();

        private delegate void CopyHandler<T>(T destination, T source);

        #region IEquatable<GenericBase> Members

        public override bool Equals(object obj)
        {
            if (obj is GenericBase)
                return Equals((GenericBase)obj);
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            int hash = GetType().GetHashCode();
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                if (IsMappedAsIgnored(pi))
                    continue;
                object value = pi.GetValue(this, null);
                hash = unchecked(hash * 31 + (value == null ? 0 : value.GetHashCode()));
            }
            return hash;
        }

        /// <summary>
        /// A property mapped as Ignored takes part in neither Equals nor GetHashCode.
        /// </summary>
        private static bool IsMappedAsIgnored(PropertyInfo pi)
        {
            object[] attr = pi.GetCustomAttributes(typeof(Database.Generic.MappingAttribute), true);
            return attr.Length > 0 && ((Database.Generic.MappingAttribute)attr[0]).Field == Database.Generic.Field.Ignored;
        }

        /// <summary>
        /// Equal only when both have the same runtime type and every public property matches,
        /// skipping properties mapped as Ignored.
        /// </summary>
        public bool Equals(GenericBase gb)
        {
            if ((object)gb == (object)this)
                return true;

            if (gb == null || GetType() != gb.GetType())
                return false;

            foreach (PropertyInfo pi in gb.GetType().GetProperties())
            {
                // Ignored properties are left out, so they never make two records unequal.
                if (IsMappedAsIgnored(pi))
                    continue;
                // For some reason the test p.GetIndexParameters().Length == 0 is not available but seem to work
                object ownValue = pi.GetValue(this, null);
                object otherValue = pi.GetValue(gb, null);
                // Values are compared with their own Equals, so collection properties compare by
                // reference.
                if (ownValue != null && otherValue != null)
                {
                    if (!ownValue.Equals(otherValue))
                    {
                        return false;
                    }
                }
                // A null on just one side means unequal; null on both sides counts as equal.
                if (ownValue == null ^ otherValue == null)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Copy method that can be used to copy all the properties from one instance to another
        /// If the destinatation object contains items with the same name with different types the 
        /// copying will fail. No other limitations.
        /// To enable easier copying copy from base to the concrete class type
        /// </summary>
        /// <param name="gb">The source object to copy from.</param>
        public void CopyAll(GenericBase gb)
        {
            // Properties come from this object's type, and each value is read from the source
            // through the destination's PropertyInfo, so the source must be of that type or
            // derived from it.
            PropertyInfo[] destinationPropertyInfos = GetType().GetProperties();
            foreach (PropertyInfo destinationProperty in destinationPropertyInfos)
            {
                PropertyInfo sourceProperty = gb.GetType().GetProperty(destinationProperty.Name);
                // Read-only properties on the destination are skipped; a property with a
                // same-named source property of a different type fails at SetValue.
                if (sourceProperty != null && destinationProperty.GetSetMethod() != null)
                    destinationProperty.SetValue(this, destinationProperty.GetValue(gb, null), null);
            }
        }

        /// <summary>
        /// Builds one copy delegate per T on first use and caches it; later calls run the emitted
        /// setters directly without reflection.
        /// </summary>
        protected static void CopyAllUsingIL<T>(T destination, T source)
        {
            // Two threads may both build the method at once; the last one stored wins, and either
            // result copies the same way.
            if (!GeneratedCopyMethods.ContainsKey(typeof(T)))
            {
                string generatedMethodName = $"DoCopyAllFrom_{typeof(T).ToString()}";
                DynamicMethod method = new DynamicMethod(
                    generatedMethodName, null, new[] { typeof(T), typeof(T) }, true);
                ILGenerator gen = method.GetILGenerator();
                var propertyInfos = typeof(T).GetProperties();
                foreach (var destinationProperty in propertyInfos)
                {
                    PropertyInfo sourceProperty = typeof(T).GetProperty(destinationProperty.Name);
                    // A property with a setter but no getter would emit a call with a null method
                    // and fail while generating.
                    if (sourceProperty != null && destinationProperty.CanWrite)
                    {
                        // Emits the IL that is equivalent to:
                        // dest.Property = src.Property;
                        gen.Emit(OpCodes.Ldarg_0);
                        gen.Emit(OpCodes.Ldarg_1);
                        // Plain Call instead of Callvirt, so a derived type's virtual property
                        // override is not used when T is the base type.
                        gen.Emit(OpCodes.Call, destinationProperty.GetGetMethod());
                        gen.Emit(OpCodes.Call, destinationProperty.GetSetMethod());
                    }
                }

                // Return from the method (void so returns none).
                gen.Emit(OpCodes.Ret);

                // Stored as object because the dictionary holds delegates of different
                // CopyHandler<T> types.
                GeneratedCopyMethods[typeof(T)] = method.CreateDelegate(typeof(CopyHandler<T>));
            }

            CopyHandler<T> generatedMethod = (CopyHandler<T>)GeneratedCopyMethods[typeof(T)];
            generatedMethod(destination, source);
        }
    }
}
