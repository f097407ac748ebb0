/*
 * The root of the search templates XML document: a list of SearchTemplate elements, converted into
 * separate case and party DTO lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
  [System.Xml.Serialization.XmlRootAttribute("SearchTemplates", Namespace="http://privavia.com/f2/searchtemplate/search/schema/2017/05/09")]
  public class SearchTemplatesDefinition
  {
		public SearchTemplatesDefinition()
		{
			// Starts empty, so a document with no SearchTemplate elements still converts.
			Templates = new List<SearchTemplateDefinition>();
		}
    
    [System.Xml.Serialization.XmlElementAttribute("SearchTemplate")]
    public List<SearchTemplateDefinition> Templates {
      get;
      set;
    }

		public SearchTemplatesDTO ToDTO()
		{
			// Templates are filtered by Entity before ToDTO is called, so templates of other
			// entities are dropped instead of throwing.
			return new SearchTemplatesDTO
			{
				CaseSearchTemplates = Templates.Where(t => t.Entity == SearchTemplateEntityEnum.Case).Select(t => t.ToDTO() as CaseSearchTemplateDTO).ToList(),
				PartySearchTemplates = Templates.Where(t => t.Entity == SearchTemplateEntityEnum.Party).Select(t => t.ToDTO() as PartySearchTemplateDTO).ToList()
			};
		}
	}
}
