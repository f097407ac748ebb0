using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
	/// <summary>
	/// Type of notification of document upload.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum SendUploadLinkNotifyType : byte
	{
		/// <summary>
		/// Notifies when a user uploads a document.
		/// </summary>
		WhenDocumentIsUploaded,

		/// <summary>
		/// Notifies when upload link has expired.
		/// </summary>
		WhenTimeIsUp,

		/// <summary>
		/// Notifies when a user uploads document or when upload link has expired.
		/// </summary>
		WhenDocumentIsUploadedOrTimeIsUp,

		/// <summary>
		/// Never notify.
		/// </summary>
		Never
	}
}
