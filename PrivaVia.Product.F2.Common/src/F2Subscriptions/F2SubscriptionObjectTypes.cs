using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
	/// <summary>
	/// Object types for F2 subscriptions.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum F2SubscriptionObjectTypes
	{
		/// <summary>
		/// Dossier
		/// </summary>
		Dossier
	}
}
