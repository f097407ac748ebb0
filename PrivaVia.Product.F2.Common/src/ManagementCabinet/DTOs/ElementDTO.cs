/*
 * One cabinet element; ShelfDTO puts it into periods by PeriodMarker and groups it by ColorGroup.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
   using System;

   public class ElementDTO
   {
      public long ElementId { get; set; }
      public DateTime? PeriodMarker { get; set; }
      public string ColorGroup { get; set; }
   }
}
