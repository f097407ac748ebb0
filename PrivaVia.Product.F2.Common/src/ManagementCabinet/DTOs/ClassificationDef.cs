/*
 * A classification entry stored as XML attributes, with a name, a hex code and two texts, and
 * ordered by name.
 */
namespace PrivaVia.Product.F2.Common.ManagementCabinet.DTOs
{
   using System.Xml.Serialization;

   public class ClassificationDef : System.IComparable
   {
      [XmlAttribute("Name")] 
      public string Name { get; set; }

      [XmlAttribute("HexCode")] 
      public string HexCode { get; set; }
      
      [XmlAttribute("ShortText")] 
      public string ShortText { get; set; }
      
      [XmlAttribute("LongText")] 
      public string LongText { get; set; }

      public int CompareTo(object obj)
      {
         var classificationDef = obj as ClassificationDef;

         if (classificationDef == null)
            return -1;

         // Compares the other entry's Name with this one's, so a sort gives descending name order;
         // an argument that is not a ClassificationDef gives -1, which puts this instance first.
         return classificationDef.Name.CompareTo(Name);
      }
   }
}
