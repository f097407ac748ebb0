/*
 * Looks up a mapping element by field name.
 */
using PrivaVia.Utility;

namespace PrivaVia.Utility.ObjectMapper
{
   public interface IObjectMapping
   {
      ObjectMappingElement GetElement(string namefieldName);
   }
}
