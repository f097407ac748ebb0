using System;

namespace PrivaVia.Utility
{
   /// <summary>
   /// Marks a class as the implementation that <see cref="DependencyContainer.Resolve{T}"/> uses for
   /// the service when nothing else is registered for it.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class)]
   public class DefaultDependencyImplementationAttribute : Attribute
   {
      public Type Service { get; private set; }

      public DefaultDependencyImplementationAttribute(Type service)
      {
         Service = service;
      }
   }
}
