using System;
using System.Collections.Concurrent;
using System.Linq;

namespace PrivaVia.Utility
{
   /// <summary>
   /// The process wide container; set at start-up. A service that nothing registered is resolved
   /// to the class in its assembly that names it with <see cref="DefaultDependencyImplementationAttribute"/>,
   /// also before any container is set.
   /// </summary>
   public static class DependencyContainer
   {
      public static IDependencyContainer Container { get; set; }

      private static readonly ConcurrentDictionary<Type, Type> DefaultImplementations = new ConcurrentDictionary<Type, Type>();

      public static T Resolve<T>()
      {
         Type implementation = GetDefaultImplementation(typeof(T));
         if (Container == null)
         {
            if (implementation == null)
               throw new InvalidOperationException("No container has been set and " + typeof(T) + " has no default implementation.");
            return (T)Activator.CreateInstance(implementation);
         }

         if (implementation != null)
            Container.AddComponentIfNotRegistered(typeof(T), implementation);
         return Container.Resolve<T>();
      }

      public static T[] ResolveAll<T>()
      {
         return Container.ResolveAll<T>();
      }

      public static void AddComponent(string key, Type service, Type implementation)
      {
         Container.AddComponent(key, service, implementation);
      }

      private static Type GetDefaultImplementation(Type service)
      {
         return DefaultImplementations.GetOrAdd(service, s => s.Assembly.GetTypes().FirstOrDefault(t =>
            t.GetCustomAttributes(typeof(DefaultDependencyImplementationAttribute), false)
               .Cast<DefaultDependencyImplementationAttribute>().Any(a => a.Service == s)));
      }
   }
}
