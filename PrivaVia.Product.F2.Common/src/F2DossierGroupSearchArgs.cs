/*
 * Pairs dossier search arguments with the keys to group results by; GroupBy starts empty, while
 * SearchArgs stays null until set.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	public class F2DossierGroupSearchArgs
	{
		public F2DossierSearchArguments SearchArgs { get; set; }

		public List<string> GroupBy { get; set; }

		public F2DossierGroupSearchArgs()
		{
			GroupBy = new List<string>();
		}
	}
}
