using System;

namespace PrivaVia.Utility
{
   /// <summary>
   /// Hands out the registered implementation of a service.
   /// </summary>
   public interface IDependencyResolver
   {
      T Resolve<T>();

      object Resolve(Type service);
   }
}
