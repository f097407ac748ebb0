/*
 * Autosave choices, never or by connection speed, each with a Description text.
 */
using System.ComponentModel;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	public enum AutosaveMode
	{
		[Description("Never")]
		Never,
		[Description("Slow#Autosave")]
		SlowConnection,
		[Description("Fast#Autosave")]
		FastConnection
	}
}
