// A small replacement for Limilabs Mail.dll, written from the project's calls: IMAP folders, search criteria and flags over MailKit's.
using System.Collections.Generic;
using MailKit;
using MailKit.Search;

namespace Limilabs.Client.IMAP
{
	public enum SubFolders
	{
		/// <summary>The top level and the level below it.</summary>
		One,
		/// <summary>The direct children only.</summary>
		ChildrenOnly,
	}

	public class FolderInfo
	{
		internal readonly IMailFolder Folder;

		internal FolderInfo(IMailFolder folder)
		{
			Folder = folder;
		}

		/// <summary>The full name, such as "INBOX/Work".</summary>
		public string Name => Folder.FullName;
		public char SeparatorCharacter => Folder.DirectorySeparator;
		public bool CanSelect => (Folder.Attributes & FolderAttributes.NoSelect) == 0;
	}

	/// <summary>The selected folder.</summary>
	public class FolderStatus
	{
		internal FolderStatus(string name, long messageCount)
		{
			Name = name;
			MessageCount = messageCount;
		}

		public string Name { get; }
		public long MessageCount { get; }
	}

	public interface ICriterion
	{
		SearchQuery Query { get; }
	}

	public sealed class Flag : ICriterion
	{
		public static readonly Flag All = new Flag("ALL", SearchQuery.All);
		public static readonly Flag Seen = new Flag(@"\Seen", SearchQuery.Seen);

		Flag(string name, SearchQuery query)
		{
			Name = name;
			Query = query;
		}

		public string Name { get; }
		public SearchQuery Query { get; }

		internal static List<Flag> From(MessageFlags flags)
		{
			var list = new List<Flag>();
			if ((flags & MessageFlags.Seen) != 0)
				list.Add(Seen);
			return list;
		}
	}

	public sealed class Expression : ICriterion
	{
		Expression(SearchQuery query)
		{
			Query = query;
		}

		public SearchQuery Query { get; }

		/// <summary>Messages strictly smaller than size bytes.</summary>
		public static Expression Smaller(long size) => new Expression(SearchQuery.SmallerThan((int)size));
	}
}
