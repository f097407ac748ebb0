/*
 * Queues a mailbox for import. The mailbox's id is resolved through the mail handler, an
 * EmptyMailBoxEvent is published on the bus, and the handler is then told that the mailbox was
 * queued. The user-based overload looks up the user's mail server account and passes false for
 * retrying when no mails are found. A missing id or bus makes the call return without doing
 * anything.
 */
using log4net;
using PrivaVia.Product.F2.Common;
using System.ServiceModel;
using System;
using PrivaVia.F2.MailImportMessages;
using PrivaVia.Utility;
using PrivaVia.Castle;
using Rebus.Bus;


namespace PrivaVia.Cabinet.Server.Server.MailImport
{
	public class MailImportService
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(MailImportService));

		private IMailHandler MailHandler { get { return ObjectContainer.Instance.Resolve<IMailHandler>(); } }


		public void StartMailImportForUser(StartMailImportForUserArgs args, EsdhUserInfo uinf)
		{
			EsdhParty user = EsdhPartyHandler.GetUserAsEsdhParty(organizationId: null, userDocId: args.UserDocId, userInfo: uinf);
			StartMailImportForUser(accountName: user.MailServerAccountId, tryAgainIfNoMails: false);
		}

		/// <summary>
		/// Links a mailbox to its id and adds it to the import queue
		/// </summary>
		/// <param name="accountName">name of the mailbox</param>
		/// <param name="tryAgainIfNoMails"></param>
		public void StartMailImportForUser(string accountName, bool tryAgainIfNoMails)
		{
			int? id = GetDocId(accountName);

			if (id != null)
			{
				IBus bus = ObjectContainer.Instance.Resolve<IBus>();
				if (bus != null)
				{
					bus.Advanced.SyncBus.Publish(new EmptyMailBoxEvent { MailBox = accountName, TryAgainIfNoMails = tryAgainIfNoMails });
					MailHandler.MailBoxAddedToImportQueue(id.Value);
				}
			}
		}

		public int? GetDocId(string accountName)
		{
			try
			{
				MailInfo info = MailHandler.GetMailInfo(accountName, false);
				return info.DocId;
			}
			catch (Exception)
			{
				Logger.WarnFormat("No user with mail account {0} found", accountName);
				return null;
			}
		}
	}
}
