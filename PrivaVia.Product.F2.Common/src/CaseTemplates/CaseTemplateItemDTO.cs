/*
 * Base item of a case template, tagged with its DataTemplateItem kind. The XmlInclude attributes
 * let XmlSerializer write and read the seven listed subclasses through this base type, so a new
 * subclass must be listed there as well.
 */
using PrivaVia.Product.F2.Common.DataTemplates;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    [XmlInclude(typeof(CaseTemplateEnumTypeItemDTO))]
    [XmlInclude(typeof(CaseTemplateProgressCodeItemDTO))]
    [XmlInclude(typeof(CaseTemplatePartiesItemDTO))]
    [XmlInclude(typeof(CaseTemplateIntItemDTO))]
    [XmlInclude(typeof(CaseTemplateDateTimeItemDTO))]
    [XmlInclude(typeof(CaseTemplateTaskGuideItemDTO))]
    [XmlInclude(typeof(CaseTemplateTitleItemDTO))]
    public class CaseTemplateItemDTO : DataTemplateItemDTO
    {
        public DataTemplateItem Type { get; set; }
    }
}
