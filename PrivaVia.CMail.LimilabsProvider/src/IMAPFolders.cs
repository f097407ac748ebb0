/*
 * Lists, looks up and creates the direct subfolders of one owner folder. Nothing is cached, so
 * Count, lookup and enumeration each issue a fresh folder listing. The root folder, named "/", is
 * special: its children are listed and named without any prefix.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.CMail.LimilabsProvider
{
	using LogManager = log4net.LogManager;
	using ILog = log4net.ILog;

	internal class IMAPFolders : ICMFolders
	{
		public IMAPFolders(IMAPFolder owner)
		{
			Owner = owner;
		}

		public IMAPFolder Owner { get; private set; }
		public ICMStore Store => Owner.Store;

		public int Count => GetChildren().Count;

		string RelativeToFullPath(string folderName)
		{
			// Owner "INBOX" with separator '.' and name "Work" gives "INBOX.Work"; under the root
			// the name is used as is.
			if (Owner.FullName == "/")
				return folderName;
			else
				return Owner.FullName + Owner.SeparatorCharacter + folderName;
		}

		public ICMFolder Add(string folderName)
		{
			return Owner.Store.Session.EH.Wrap(logger, "Creating folder " + folderName, () =>
			{
				var fn = RelativeToFullPath(folderName);
				Owner.Store.ImapSession.CreateFolder(fn);
				// The new wrapper has no FolderInfo, so a later selection of it goes by name.
				return new IMAPFolder(Owner.Store, Owner, fn, Owner.SeparatorCharacter);
			});
		}

		public ICMFolder GetByName(string folderName)
		{
			// Matches on the child's full path, not its last segment.
			var fi = GetChildren().FirstOrDefault(f => f.Name == RelativeToFullPath(folderName));
			if (fi == null)
				return null;
			return new IMAPFolder(Owner.Store, Owner, fi.Name, Owner.SeparatorCharacter) { Folder = fi };
		}

		IList<Limilabs.Client.IMAP.FolderInfo> GetChildren()
		{
			if (Owner.FullName == "/")
				return Owner.Store.ImapSession.GetFolders(Limilabs.Client.IMAP.SubFolders.ChildrenOnly);
			return Owner.Store.ImapSession.GetFolders(Owner.FullName + Owner.SeparatorCharacter, Limilabs.Client.IMAP.SubFolders.ChildrenOnly);
		}

		IEnumerable<ICMFolder> GetEnumerable()
		{
			return from fi in GetChildren()
				   select new IMAPFolder(Owner.Store, Owner, fi.Name, Owner.SeparatorCharacter) { Folder = fi } as ICMFolder;
		}

		public IEnumerator<ICMFolder> GetEnumerator() { return GetEnumerable().GetEnumerator(); }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerable().GetEnumerator(); }

		static readonly ILog logger = LogManager.GetLogger(typeof(IMAPFolders));
		public void Dispose()
		{
		}
	}
}
