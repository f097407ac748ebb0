/*
 * Holds the settings of one search template, which XmlSerializer reads from the attributes of a
 * SearchTemplate element, together with the Columns array, where each element name selects the
 * column subclass.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
  public partial class SearchTemplateDefinition {
  
      [System.Xml.Serialization.XmlAttributeAttribute("Title")]
      public string Title {
          get;
          set;
      }

      [System.Xml.Serialization.XmlAttributeAttribute("Id")]
      public string Id {
          get;
          set;
      }

      [System.Xml.Serialization.XmlAttributeAttribute("DataSource")]
      public string DataSource {
          get;
          set;
      }

      /// <summary>
      /// Selected as the first output column, used in the in list of GenerateValueSql, and used as
      /// the key of the GenerateValuesDict results.
      /// </summary>
      [System.Xml.Serialization.XmlAttributeAttribute("Identity")]
      public string Identity {
          get;
          set;
      }

      [System.Xml.Serialization.XmlAttributeAttribute("Entity")]
      public SearchTemplateEntityEnum Entity {
          get;
          set;
      }

      /// <summary>
      /// An optional base where clause; GenerateSQL starts from it and appends the column
      /// conditions with " and ".
      /// </summary>
      [System.Xml.Serialization.XmlAttributeAttribute("Condition")]
      public string Condition {
          get;
          set;
      }
      
      /// <summary>
      /// Each element name picks the subclass; for example, a StringColumn element is read as a
      /// SearchTemplateStringColumnDefinition.
      /// </summary>
      [System.Xml.Serialization.XmlArrayAttribute("Columns")]
      [System.Xml.Serialization.XmlArrayItemAttribute("BoolColumn", typeof(SearchTemplateBoolColumnDefinition))]
      [System.Xml.Serialization.XmlArrayItemAttribute("IntColumn", typeof(SearchTemplateIntColumnDefinition))]
      [System.Xml.Serialization.XmlArrayItemAttribute("DateColumn", typeof(SearchTemplateDateColumnDefinition))]
      [System.Xml.Serialization.XmlArrayItemAttribute("EnumColumn", typeof(SearchTemplateEnumColumnDefinition))]
      [System.Xml.Serialization.XmlArrayItemAttribute("StringColumn", typeof(SearchTemplateStringColumnDefinition))]
      [System.Xml.Serialization.XmlArrayItemAttribute("DecimalColumn", typeof(SearchTemplateDecimalColumnDefinition))]
      public List<SearchTemplateColumnDefinition> Columns {
          get;
          set;
      }
  }
}
