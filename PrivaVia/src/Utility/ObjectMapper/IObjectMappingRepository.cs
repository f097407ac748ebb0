/*
 * Registry of object mappings keyed by Type, with calls to register, check, get and unregister.
 */
using System;

namespace PrivaVia.Utility.ObjectMapper
{
      public interface IObjectMappingRepository
   {
      void RegisterMapping(Type type, IObjectMapping mapping);
      bool ContainsMapping(Type type);
      IObjectMapping Get(Type type);
      void UnregisterMapping(Type type);
   }
}
