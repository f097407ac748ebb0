/*
 * Dossier access levels with explicit values: NoAccess 0, Read 1, Write 2 and DocumentWrite 4,
 * where DocumentWrite is declared before Write.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	[TypeConverter(typeof(EnumLocalizer))]
	public enum DossierAccessControl
	{
		[Description("NoAccess#AccessType")]
		NoAccess,
		[Description("Read#AccessType")]
		Read,
		DocumentWrite = 4,
		[Description("Write#AccessType")]
		Write = 2
	}
}
