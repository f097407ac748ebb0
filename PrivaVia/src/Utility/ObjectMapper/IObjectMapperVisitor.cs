/*
 * Visitor callbacks for walking an object: value members, and the start and end of enumerables and
 * classes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility.ObjectMapper
{
   public interface IObjectMapperVisitor
   {
      void ValueType(Type type, string name, object value);
      /// <summary>
      /// Enumerable callbacks also carry the index of the item.
      /// </summary>
      void BeginEnumerable(Type type, string name, int index);
      void EndEnumerable(Type type, string name, int index);
      void BeginClass(Type type, string name);
      void EndClass(Type type, string name);
   }
}
