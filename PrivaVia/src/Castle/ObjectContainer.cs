using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using PrivaVia.Utility;

namespace PrivaVia.Castle
{
   /// <summary>
   /// The Castle Windsor container that the whole product resolves through: <see cref="Instance"/>
   /// for Windsor's own API, <see cref="PrivaViaInstance"/> for code that takes an
   /// <see cref="IDependencyContainer"/>. Both reach the same components.
   /// </summary>
   public class ObjectContainer : IDependencyContainer
   {
      public static IWindsorContainer Instance { get; } = new WindsorContainer();

      public static IDependencyContainer PrivaViaInstance { get; } = new ObjectContainer(Instance);

      public static T Resolve<T>()
      {
         return Instance.Resolve<T>();
      }

      private readonly IWindsorContainer container;

      public ObjectContainer(IWindsorContainer container)
      {
         this.container = container;
      }

      T IDependencyResolver.Resolve<T>()
      {
         return container.Resolve<T>();
      }

      object IDependencyResolver.Resolve(Type service)
      {
         return container.Resolve(service);
      }

      T[] IDependencyContainer.ResolveAll<T>()
      {
         return container.ResolveAll<T>();
      }

      void IDependencyContainer.AddComponent(string key, Type service, Type implementation)
      {
         container.Register(Component.For(service).ImplementedBy(implementation).Named(key));
      }

      void IDependencyContainer.AddComponentIfNotRegistered(Type service, Type implementation)
      {
         lock (container)
         {
            if (!container.Kernel.HasComponent(service))
               container.Register(Component.For(service).ImplementedBy(implementation));
         }
      }
   }
}
