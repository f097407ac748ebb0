/*
 * Error is the XML error body in a fixed schema namespace, carrying a message, details, a reason
 * code and Atom links. ErrorReasonCodes holds the known ReasonCode strings, grouped into case
 * file, framework and edit lock errors, for callers to compare against.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ramone.MediaTypes.Atom;

namespace PrivaVia.F2.Rest.Interface
{
	[XmlRoot(Namespace = "http://privavia.com/casefile/schema/")]
	public class Error
	{
		public string Message { get; set; }

		public string Details { get; set; }

		public string ReasonCode { get; set; }

		/// <summary>
		/// Each list item is serialized as its own repeated Link element directly under Error, with
		/// no wrapping list element.
		/// </summary>
		[XmlElement("Link")]
		public List<AtomLink> Links { get; set; }
	}

	/// <summary>
	/// Common strings for Error.ReasonCode
	/// </summary>
	public class ErrorReasonCodes
	{
		// CaseFile errors
		public const string DossierCaseClosed = "DossierCaseClosed";
		public const string DossierNoReadAccess = "DossierNoReadAccess";
		public const string DossierNoWriteAccess = "DossierNoWriteAccess";
		public const string DossierOnMeeting = "DossierOnMeeting";
		public const string DossierBadTitle = "DossierBadTitle";
		public const string DossierBadCPR = "DossierBadCPR";
		public const string DossierBadCaseNumber = "DossierBadCaseNumber";
		public const string DossierBadResponsible = "DossierBadResponsible";
		public const string DossierCaseNotFound = "DossierCaseNotFound";
		public const string DossierNoResponsible = "DossierNoResponsible";
		public const string DossierDocumentNoWriteAccess = "DossierDocumentNoWriteAccess";
		public const string DossierDocumentNotFound = "DossierDocumentNotFound";
		public const string DossierNotFound = "DossierNotFound";

		// Framework errors
		public const string UnableToDecodeErrorDetails = "UnableToDecodeErrorDetails";

		// Edit lock errors
		public const string Locked = "Locked";
		public const string LockedByAnotherUser = "LockedByAnotherUser";
	}
}
