/*
 * Represents one IMAP folder by its full server path. Its child-folder and mail collections are
 * created up front, but they query the server only when used. Selection goes through the store's
 * single IMAP connection, and a cached FolderInfo is used in preference to the bare name when one
 * is present.
 */
using System;
using System.Linq;

namespace PrivaVia.CMail.LimilabsProvider
{
    using LogManager = log4net.LogManager;
    using ILog = log4net.ILog;

    internal class IMAPFolder : ICMFolder
	{
		public IMAPStore Store { get; private set; }

		ICMStore ICMFolder.Store { get { return Store; } }

		public string FullName { get; private set; }

		public char SeparatorCharacter { get; private set; }

		public Limilabs.Client.IMAP.FolderInfo Folder;

		public bool IsInbox { get; set; }

		public IMAPFolder(IMAPStore store, IMAPFolder parent, string fullName, char separatorCharacter)
		{
			Store = store;
			FullName = fullName;
			Parent = parent;
			SeparatorCharacter = separatorCharacter;
			Folders = new IMAPFolders(this);
			Mails = new IMAPMails(this);
		}

		public IMAPFolder(IMAPStore store, IMAPFolder parent, Limilabs.Client.IMAP.FolderInfo folder)
			: this(store, parent, folder.Name, folder.SeparatorCharacter)
		{
			Folder = folder;
		}

		/// <summary>
		/// Last path segment: with '.' as separator, "INBOX.Work" gives "Work"; a name without the
		/// separator is returned whole.
		/// </summary>
		public string Name => FullName.Substring(FullName.LastIndexOf(SeparatorCharacter) + 1);

		public string ID => FullName;

        public Limilabs.Client.IMAP.FolderStatus SelectAndGetStatus()
		{
			return Store.Session.EH.Wrap(logger, $"SelectAndGetStatus: selecting folder '{FullName}'", () =>
			{
				// Skips the round trip when the store reports this folder as already selected; on
				// failure the wrapper yields null unless errors are set to throw.
				if (Store.SelectedFolder != FullName)
                {
					if (Folder != null)
						Store.ImapSession.Select(Folder);
					else
						Store.ImapSession.Select(FullName);
				}

				return Store.ImapSession.CurrentFolder;
			});
		}

		public ICMFolder EnsureFolder(string folderName)
		{
			var folder = Folders.GetByName(folderName);
			if (folder == null)
				folder = Folders.Add(folderName);
			return folder;
		}

		public ICMFolder Parent { get; private set; }
		public ICMFolders Folders { get; private set; }
		public ICMItems Mails { get; private set; }

		static readonly ILog logger = LogManager.GetLogger(typeof(IMAPMails));

		public void Dispose()
		{
		}
	}
}
