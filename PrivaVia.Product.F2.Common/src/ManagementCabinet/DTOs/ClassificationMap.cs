/*
 * Wraps a serializable dictionary of classification definitions; the constructor creates it empty,
 * so it starts non-null.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
   public class ClassificationMap
   {
      public XmlSerializableDictionaryWrapper<ClassificationDef> MapWrapper { get; set; }

      public ClassificationMap() : base()
      {
         MapWrapper = new XmlSerializableDictionaryWrapper<ClassificationDef>();
      }
   }
}
