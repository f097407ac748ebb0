using PrivaVia.CMail;
using PrivaVia.Log;
using PrivaVia.Utility;
using Limilabs.Mail.MSG;
using System;
using System.IO;
using System.Linq;

namespace PrivaVia.CMail.LimilabsProvider
{
	public class MSGProvider : ICMFileProvider
	{
		public string FileExtension => ".msg";

		public string MimeType => "application/vnd.ms-outlook";

		public ICMMail LoadFromBytes(byte[] data, ICMSession session = null)
		{
			using (var ms = new MemoryStream(data))
			{
				return CMailFileProvider.LoadFromStream(this, ms, session);
			}
		}

		public ICMMail LoadFromFile(string filePath, ICMSession session = null)
		{
			using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				using (var msgConv = new MsgConverter(fs))
				{
					try
					{
						var mail = ExtractMail(msgConv);
						return LimilabsMail.Create(mail);
					}
					catch (Exception e)
					{
						MSGProvider.logger.Error("Failed to extract mail from msg-file: " + filePath, e);
						return null;
					}
				}
			}
		}

		private Limilabs.Mail.IMail ExtractMail(MsgConverter converter)
		{
			Msg2IMailConfiguration config = new Msg2IMailConfiguration();
			// Automatic extraction is turned off here because ResolveSignedMail handles signed
			// content itself.
			config.SMIMEConfiguration.ExtractSignedAutomatically = false;

			Limilabs.Mail.IMail mail = converter.CreateMessage(config);
			return ResolveSignedMail(mail);
		}

		static readonly PrivaVia.Log.ILog logger = PrivaVia.Log.LogManager.GetLogger(typeof(MSGProvider));

		/// <summary>
		/// Limilabs.Mail does it quite badly when a mail is signed. 
		/// Therefore this method is huristical.
		/// </summary>
		/// <param name="mail"></param>
		/// <returns></returns>
		internal static Limilabs.Mail.IMail ResolveSignedMail(Limilabs.Mail.IMail mail)
		{
			//try alternative method to extract signed mail if it appears it hasn't been done
			if(mail.IsSigned && mail.NeedsSignedExtraction)
			{
				var sm = mail.ExtractSigned();
				//extracting a new signed mail from a signed mail will override its html/text content
				//but we need to keep the original content, so we set the content after extracting signed mail again
				var bld = mail.ToBuilder();
				bld.Text = sm.Text;
				bld.Html = sm.Html;

				mail = bld.Create();
			}

			return mail;
		}

		/// <summary>
		/// Copying into .msg is not supported and always gives null.
		/// </summary>
		public ICMMail CopyFrom(ICMMail mail)
		{
			return null;
		}
	}
}
