/*
 * Returns the ICache for a given cache name.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Caching
{
   public interface ICacheFactory
   {
      ICache GetCache(string name);
   }
}
