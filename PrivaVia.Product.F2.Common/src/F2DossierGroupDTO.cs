/*
 * One named group of dossier list entries; the constructor starts Entrys as an empty list, so
 * callers can add entries without a null check.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class F2DossierGroupDTO
	{
		public string GroupName { get; set; }
		public List<F2DossierListEntry> Entrys { get; set; }

		public F2DossierGroupDTO()
		{
			Entrys = new List<F2DossierListEntry>();
		}
	}
}
