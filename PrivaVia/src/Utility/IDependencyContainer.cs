using System;

namespace PrivaVia.Utility
{
   /// <summary>
   /// A resolver that components can also be registered in.
   /// </summary>
   public interface IDependencyContainer : IDependencyResolver
   {
      T[] ResolveAll<T>();

      void AddComponent(string key, Type service, Type implementation);

      /// <summary>
      /// Registers the implementation unless the service already has one.
      /// </summary>
      void AddComponentIfNotRegistered(Type service, Type implementation);
   }
}
