using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common
{
	/// <summary>
	/// A struct, so copies share the same TableNames list.
	/// </summary>
	[Serializable]
	public struct DynamicEnumUpdateInfo
	{
		public DateTime LastUpdated;

		public List<string> TableNames;

		public DynamicEnumUpdateInfo(DateTime updated, List<string> names)
		{
			LastUpdated = updated;
			TableNames = names;
		}
	}
}
