/*
 * Organizations part of the navigation: the organization list, a separate private top node, and
 * the party search templates.
 */
using PrivaVia.Product.F2.Common.Party;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;

namespace PrivaVia.Product.F2.Common.Navigation
{
    public class NavigationOrganizationsDTO
    {
        public List<OrganizationDTO> Organizations { get; set; }

        public OrganizationDTO PrivateTopNode { get; set; }

        public List<PartySearchTemplateDTO> PartySearchTemplates { get; set; }
    }
}
