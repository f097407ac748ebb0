using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
	/// <summary>
	/// All the types of actions that can be applied to F2 subscription.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum F2SubscriptionActions
	{
		/// <summary>
		/// Only one action exists, so it is both 0 and the default value.
		/// </summary>
		AddToInbox
	}
}
