using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Communication between client and server. Used to decide when to reload the full list.
    /// We might also opt out all non-active items.
    /// </summary>
    public class EnumTypeItemsDTO
    {
        public enum StatusCode
        {
            Ok,
            NotModified
        }

        public StatusCode Status { get; set; }
        public System.DateTime LastModified { get; set; }
        public List<EnumTypeItem> Items {get;set;}

        EnumTypeItemsDTO()
        {
        }

        public EnumTypeItemsDTO(StatusCode status, System.DateTime lastModified, List<EnumTypeItem> items)
        {
            Status = status;
            LastModified = lastModified;
            Items = items;
        }

        /// <summary>
        /// Items is null here, so a client must check Status and keep its earlier list before
        /// reading Items.
        /// </summary>
        public static EnumTypeItemsDTO NotModified(System.DateTime lastModified)
        {
            return new EnumTypeItemsDTO(StatusCode.NotModified, lastModified, null);
        }

        /// <summary>
        /// Takes the items first and the timestamp second, the reverse of the constructor.
        /// </summary>
        public static EnumTypeItemsDTO OK(List<EnumTypeItem> items, System.DateTime lastModified)
        {
            return new EnumTypeItemsDTO(StatusCode.Ok, lastModified, items);
        }
    }
}
