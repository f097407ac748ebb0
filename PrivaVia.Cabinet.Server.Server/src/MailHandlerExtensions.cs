using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using log4net;
using PrivaVia.CMail;
using PrivaVia.EncodingTools;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
namespace PrivaVia.Cabinet.Server.Server
{
	#region MailHandler

	/// <summary>
	/// Convenience overloads of IMailHandler that take mail objects or documents in place of ids,
	/// and write mail bodies to files.
	/// </summary>
	public static class MailHandlerExtensions
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(MailHandlerExtensions));
		public static SimpleEmail GetSimpleMail(this IMailHandler mh, long documentNodeId, int version, UserInfo userinfo)
		{
			return mh.GetSimpleMail(documentNodeId, version, userinfo, null, out var _);
		}

		public static SimpleEmail GetSimpleEmailZipped(this IMailHandler mh, long documentNodeId, int version, UserInfo userInfo)
		{
			SimpleEmail simpleMail = null;
			try
			{
				simpleMail = mh.GetSimpleMail(documentNodeId, version, userInfo);
				// Compression is applied after the lookup, so the returned body is in compressed
				// form.
				simpleMail?.CompressBodyText();
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				logger.Debug("Exception info: ", ex);
				// COM errors from the mail parsers are surfaced as a missing resource; other
				// exceptions pass through unchanged.
				throw new MissingResourceException(ex.Message);
			}

			return simpleMail;
		}

		/// <summary>
		/// Extracts the mail from the document node and returns it as the simple email object. Returns null if the document is null.
		/// </summary>
		/// <param name="mh"></param>
		/// <param name="document">The document node.</param>
		/// <param name="userinfo">The user who owns the mail.</param>
		/// <returns>The Simple Email of the email.</returns>
		public static SimpleEmail GetSimpleEmailForDocument(this IMailHandler mh, Document document, UserInfo userinfo)
		{
			if (document != null)
			{
				return mh.GetSimpleEmailForDocument(document.DocumentId, userinfo);
			}
			return null;
		}

		/// <summary>
		/// The simple mail is extracted from normal mail files or from .msg files,
		/// </summary>
		/// <param name="documentNodeId">Document node id</param>
		/// <param name="version">Document version. -1 for current</param>
		/// <param name="uinf">The user</param>
		/// <param name="htmlFile">Output file path</param>
		/// <param name="encoding">Returns the encoding of the simple email. null if not html file.</param>
		/// <returns></returns>
		public static bool ExtractToHtmlFile(this IMailHandler mh, long? documentNodeId, int version, UserInfo uinf, string msgOrEmlFile, string htmlFile, out Encoding encoding, out SimpleEmail simpleEmail)
		{
			encoding = null;
			string html = ExtractToHtml(mh, documentNodeId, version, uinf, msgOrEmlFile, out simpleEmail);
			if (html == null)
				return false;
			// The encoding is chosen from the content so the written file can hold every character
			// in it; callers get it back to read the file.
			encoding = EncodingUtility.ResolveOutputEncoding(html);
			using (var w = new StreamWriter(htmlFile, false, encoding))
			{
				w.Write(html);
			}

			return true;
		}

		public static string ExtractToHtml(this IMailHandler mh, long documentNodeId, int version, UserInfo uinf, out SimpleEmail simpleEmail)
		{
			return ExtractToHtml(mh, documentNodeId, version, uinf, null, out simpleEmail);
		}

		public static string ExtractToHtml(this IMailHandler mh, long? documentNodeId, int version, UserInfo uinf, string msgOrEmlFile, out SimpleEmail simpleEmail)
		{
			return ExtractToHtml(mh, documentNodeId, version, uinf, msgOrEmlFile, out simpleEmail, out _);
		}

		public static string ExtractToHtml(this IMailHandler mh, long? documentNodeId, int version, UserInfo uinf, string msgOrEmlFile, out SimpleEmail simpleEmail, out ICMMail mail)
		{
			// Without a node id, msgOrEmlFile is parsed directly and must be given.
			if (documentNodeId.HasValue)
				simpleEmail = mh.GetSimpleMail(documentNodeId.Value, version, uinf, msgOrEmlFile, out mail);
			else
				simpleEmail = MailFileUtils.ExtractSimpleMailFromFile(msgOrEmlFile, out mail);

			// GetSimpleMail always returns an object, so null here only comes from parsing a file
			// directly.
			if (simpleEmail == null)
				return null;

			// Note: simple mail always has body text - also if there is no "File to extract"
			return simpleEmail.BodyText;
		}

		public static bool SaveSimpleEmailBodyTextToFile(this IMailHandler mh, long documentId, UserInfo uinf, string outputfile, out Encoding encoding)
		{
			encoding = null;
			SimpleEmail sm = mh.GetSimpleEmailForDocument(documentId, uinf);
			if (sm == null || sm.BodyText == null)
				return false;

			encoding = EncodingUtility.ResolveOutputEncoding(sm.BodyText);

			using (var w = new StreamWriter(outputfile, false, encoding))
			{
				w.Write(sm.BodyText);
			}

			return true;
		}

		public static List<MailInfo> GetMailBoxesToBeChecked(this IMailHandler mh, string mailServerAddress, bool getPersonalMailboxes)
		{
			return mh.GetMailBoxes(mailServerAddress, getPersonalMailboxes, true);
		}

		public static void MarkMailImportCompleted(this IMailHandler mh, ICMMail mail)
		{
			mh.MarkMailImportCompleted(mail.ListUniqueId);
		}

		/// <summary>
		/// Unlike MarkMailImportCompleted, a null mail is allowed and does nothing.
		/// </summary>
		public static void RemoveMailFromQueue(this IMailHandler mh, ICMMail mail)
		{
			if (mail == null)
				return;
			mh.MarkMailImportCompleted(mail.ListUniqueId);
		}

		public static void AddErrorReasonToMailRecord(this IMailHandler mh, string errorReason, ICMMail mail)
		{
			mh.AddErrorReasonToMailRecord(errorReason, mail.ListUniqueId);
		}
	}
	#endregion
}
