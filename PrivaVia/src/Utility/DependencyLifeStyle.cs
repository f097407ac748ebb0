/*
 * Dependency lifetime: one shared Singleton instance, or a new Transient instance.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Utility
{
   public enum DependencyLifeStyle
   {
      Singleton,
      Transient,
   }
}
