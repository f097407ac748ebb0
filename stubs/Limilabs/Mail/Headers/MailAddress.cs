// A small replacement for Limilabs Mail.dll, written from the project's calls: addresses, handed on to MimeKit's.
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace Limilabs.Mail.Headers
{
	/// <summary>A mailbox or a group of mailboxes in an address header.</summary>
	public abstract class MailAddress
	{
		public abstract IList<MailBox> GetMailboxes();

		internal abstract InternetAddress ToInternetAddress();

		internal static MailAddress From(InternetAddress address)
		{
			if (address is GroupAddress group)
				return new MailGroup(group.Name, group.Members.Select(From));
			var mailbox = (MailboxAddress)address;
			return new MailBox(mailbox.Address, string.IsNullOrEmpty(mailbox.Name) ? null : mailbox.Name);
		}
	}

	public class MailBox : MailAddress
	{
		public MailBox(string address, string name = null)
		{
			Address = address;
			Name = name;
		}

		public string Address { get; }
		public string Name { get; }

		public override IList<MailBox> GetMailboxes() => new List<MailBox> { this };

		internal override InternetAddress ToInternetAddress() => new MailboxAddress(Name, Address);
	}

	public class MailGroup : MailAddress
	{
		public MailGroup(string name, IEnumerable<MailAddress> addresses)
		{
			Name = name;
			Addresses = addresses.ToList();
		}

		public string Name { get; }
		public IList<MailAddress> Addresses { get; }

		public override IList<MailBox> GetMailboxes() => Addresses.SelectMany(a => a.GetMailboxes()).ToList();

		internal override InternetAddress ToInternetAddress() => new GroupAddress(Name, Addresses.Select(a => a.ToInternetAddress()));

		/// <summary>The group as it stands in a header: "Name: a@b, c@d;".</summary>
		public string Render() => ToInternetAddress().ToString();
	}
}
