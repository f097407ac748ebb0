using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2Subscriptions
{
	/// <summary>
	/// All supported F2 subscription types.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum F2SubscriptionTypes
	{
		/// <summary>
		/// The single member is 0, the default value.
		/// </summary>
		DossierApprovalStepChanged
	}
}
