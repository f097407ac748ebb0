using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	/// <summary>
	/// Different type of the navigation from process step, by default the suggested process will be choosed.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum NavigateFromProcessMode
	{
		/// <summary>
		/// Default is -1 so that the value 0 can still mean "no task". This type is not a flags
		/// enum: each value is a separate choice.
		/// </summary>
		[Description("Chose the process suggested by the creator")]
		Default = -1,

		[Description("Choose no task")]
		None = 0,

		[Description("Choose the first active task")]
		FirstActive = 1,

		[Description("Choose the first active uncompleted task")]
		FirstActiveUncompleted = 2,
	}
}
