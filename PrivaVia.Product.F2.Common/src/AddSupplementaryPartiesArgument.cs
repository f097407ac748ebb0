/*
 * Holds a list of supplementary parties together with a list of per-dossier mass-operation
 * arguments.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class AddSupplementaryPartiesArgument
	{
		public List<EsdhParty> SupplementaryParties { get; set; }
		public List<DossierMassOperationArgs> DossierMassOperationArgs { get; set; }
	}
}
