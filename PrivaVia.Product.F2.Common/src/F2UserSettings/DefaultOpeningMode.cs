/*
 * Opening modes ranked 0 to 2: read-only, documents editable, then documents and metadata
 * editable, all localized through EnumLocalizer.
 */
using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
	[TypeConverter(typeof(EnumLocalizer))]
	public enum DefaultOpeningMode
	{
		[Description("Read mode")]
		ReadOnlyMode = 0,

		[Description("Only documents in edit mode")]
		AttachementInEditMode = 1,

		[Description("Edit mode")]
		AttachementAndMetadataInEditMode = 2,
	}
}
