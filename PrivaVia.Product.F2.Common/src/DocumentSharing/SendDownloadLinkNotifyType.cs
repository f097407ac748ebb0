using System.ComponentModel;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
	/// <summary>
	/// Type of notification of downloading a document.
	/// </summary>
	[TypeConverter(typeof(EnumLocalizer))]
	public enum SendDownloadLinkNotifyType : byte
	{
		/// <summary>
		/// Notifies when a user downloads a document.
		/// </summary>
		WhenDocumentIsDownloaded,

		/// <summary>
		/// Notifies when download link has expired.
		/// </summary>
		WhenTimeIsUp,

		/// <summary>
		/// Notifies when a user downloads a document or when download link has expired.
		/// </summary>
		WhenDocumentIsDownloadedOrTimeIsUp,

		/// <summary>
		/// Never notify.
		/// </summary>
		Never
	}
}
