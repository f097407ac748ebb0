/*
 * Reads the messages of one IMAP folder: it counts them, lists their ids, and yields them lazily
 * as mail objects after a UID search. Once memory runs out, loading falls back from whole messages
 * to headers only. Each skipped or failing message is reported to the caller's search arguments.
 */
using PrivaVia.CMail.LimilabsProvider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.CMail.LimilabsProvider
{
	using LogManager = log4net.LogManager;
	using ILog = log4net.ILog;

    internal class IMAPMails : ICMItems
	{
		private int? _count = null;

		public IMAPMails(IMAPFolder owner)
		{
			Owner = owner;
		}

		public IMAPFolder Owner { get; private set; }
		public ICMStore Store => Owner.Store;
		public int Count { 
			get
			{
				// Read from the server once, on first access, and not refreshed afterwards; a
				// failed status read counts as 0.
				if (!_count.HasValue)
				{

					var fs = Owner.SelectAndGetStatus();
                    if (fs != null)
						_count = (int)fs.MessageCount;
					else
						_count = 0;
				}
				return _count.Value;
			}
		}

		public IEnumerable<ICMMail> GetItems(SearchArgs args) {
            if (Owner.Folder != null && !Owner.Folder.CanSelect) yield break; // IMAP doesn't allow selecting some special folders
			if (Owner.FullName == "/") yield break;

			Limilabs.Client.IMAP.FolderStatus fs = Owner.SelectAndGetStatus();
			if (fs == null) yield break;

			List<long> uids = null;
			Owner.Store.Session.EH.Wrap(logger, $"Getting mail from folder '{Owner.FullName}'", () =>
			{
				if (fs.MessageCount > 0)
				{
					if (args.MaxSize > 0)
						uids = Owner.Store.ImapSession.Search(Limilabs.Client.IMAP.Expression.Smaller(args.MaxSize+1));
					else
						uids = Owner.Store.ImapSession.Search(Limilabs.Client.IMAP.Flag.All);
				}
			});
            // Still null when the folder is empty or the search failed without throwing.
            if (uids == null)
				yield break;

			var createdMails = new System.Collections.Generic.List<WeakReference<LimilabsMail>>();
			bool gotOom = false;

			// Stops after args.Count mails were yielded; skipped or failing messages don't count
			// toward that limit.
			for (int i = 0, imported = 0; (i < uids.Count) && (imported < args.Count); ++i)
			{
				string uid = "";
				ICMMail icmMail = null;

				try
				{
					uid = Owner.Store.UniqueIdFromSessionUniqueId(uids[i].ToString());
					Limilabs.Mail.IMail imail = null;

					byte[] eml = null;
					if (!gotOom)
					{
						try
						{
							eml = Owner.Store.ImapSession.GetMessageByUID(uids[i]);
							imail = new Limilabs.Mail.MailBuilder().CreateFromEml(eml);
						}
						catch (OutOfMemoryException)
						{
							// Go to fall-back

							logger.DebugFormat("Got OutOfMemoryException while trying to load mail content. Will fall back to loading content on demand."); 
							// From here on every remaining message is fetched as headers only, and
							// mails already handed out that are still alive switch to loading
							// their content on demand.
							gotOom = true;

							foreach (var wrMail in createdMails)
							{
								LimilabsMail mail;
								if (wrMail.TryGetTarget(out mail))
									mail.SetWeakContent();
							}
						}
					}

					if (gotOom)
					{
						// Fall-back

						eml = Owner.Store.ImapSession.GetHeadersByUID(uids[i]);
						imail = new Limilabs.Mail.MailBuilder().CreateFromEml(eml)
				;	}

					if (!args.IsMailFailed(/*unique UUID*/uid, uids[i].ToString(), imail.Subject, Store.MailboxAddress))
					{
						icmMail = LimilabsMail.CreateFromImap(Owner, imail, eml, uids[i], !gotOom);
						// Weak references, so this list doesn't keep alive mails the caller has
						// dropped.
						createdMails.Add(new WeakReference<LimilabsMail>((LimilabsMail)icmMail));
						imported++;
					}
					else
						logger.Warn($"Skipping mail {uids[i].ToString()}");
				}
				catch (Exception e)
				{
					logger.Warn($"imap failed reading mail id = '{uids[i]}'; skipping it", e);
					args.IsMailFailed(/*unique UUID*/uid, uids[i].ToString(), null, Store.MailboxAddress);
				}

				// Yielded outside the try because C# forbids yield return inside a try block that
				// has a catch.
				if (icmMail != null)
					yield return icmMail;
			}
		}

		static readonly ILog logger = LogManager.GetLogger(typeof(IMAPMails));

		public void Dispose()
		{
		}

		public List<string> GetItemIds(SearchArgs args)
		{
			if (Owner.Folder != null && !Owner.Folder.CanSelect) // IMAP doesn't allow selecting some special folders
				return new List<string>();
			if (Owner.FullName == "/")
				return new List<string>();

			List<string> ret = new List<string>();
			Owner.Store.Session.EH.Wrap(logger, $"Getting mail from folder '{Owner.FullName}'", () =>
			{
				Limilabs.Client.IMAP.FolderStatus fs = Owner.SelectAndGetStatus();
				if (fs.MessageCount > 0)
				{
					var uids = Owner.Store.ImapSession.Search(Limilabs.Client.IMAP.Flag.All);
					// Ids take the form "<mailbox/uid>", built from the store's mailbox address
					// and the server UID; a failure inside the wrapper leaves the list empty.
					ret = uids.Select(u => $"<{Store.MailboxAddress}/{u}>").ToList();
				}
			});
			return ret;
		}
	}
}
