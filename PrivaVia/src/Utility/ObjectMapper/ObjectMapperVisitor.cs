/*
 * Gives each IObjectMapperVisitor callback an empty virtual body, so a subclass overrides only the
 * class, enumerable or value events it cares about and silently ignores the rest.
 */
using System;

namespace PrivaVia.Utility.ObjectMapper
{
    public abstract class ObjectMapperVisitor: IObjectMapperVisitor
    {
        public virtual void ValueType(Type type, string name, object value)
        {
        }

        public virtual void BeginEnumerable(Type type, string name, int index)
        {
        }

        public virtual void EndEnumerable(Type type, string name, int index)
        {
        }

        public virtual void BeginClass(Type type, string name)
        {
        }

        public virtual void EndClass(Type type, string name)
        {
        }
    }
}
