/*
 * Wraps the list of dossier groups, which the constructor creates empty so it starts non-null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class F2DossierGroupsDTO
	{
		public List<F2DossierGroupDTO> Groups { get; set; }

		public F2DossierGroupsDTO()
		{
			Groups = new List<F2DossierGroupDTO>();
		}
	}
}
