using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.Dossiers
{
	/// <summary>
	/// Contains all the possible default senders on a dossier.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum DefaultSenderEnum
	{
		/// <summary>
		/// Current user will become the sender.
		/// </summary>
		[Description("Me")]
		CurrentUser,

		/// <summary>
		/// Current unit will become the default sender.
		/// </summary>
		[Description("My actual unit")]
		CurrentUnit,
	}
}
