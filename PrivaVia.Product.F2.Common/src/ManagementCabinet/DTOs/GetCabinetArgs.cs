/*
 * Arguments for getting a cabinet: an id, an alternative, whether elements are left out, keyed
 * search values and an optional start date; the search dictionary starts empty.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
   using System;
   using PrivaVia.Utility;

   public class GetCabinetArgs
   {
      public string CabinetId { get; set; }

      public string CabinetAlternative { get; set; }

      public bool ExcludeElements { get; set; }
      
      public XmlSerializableDictionaryWrapper<string> CabinetSearchArgs { get; set; }

      public DateTime? StartDate { get; set; }

      public GetCabinetArgs()
      {
         CabinetSearchArgs = new XmlSerializableDictionaryWrapper<string>();
      }
   }
}
