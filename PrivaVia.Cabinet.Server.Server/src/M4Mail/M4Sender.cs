/*
 * Parses a sender address that may embed a party id in the form #F2PartyId=…#Email=…. Only a
 * positive id is kept, and the text after Email= becomes the address.
 */
using System.Net.Mail;
using System.Text.RegularExpressions;
using CuttingEdge.Conditions;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.M4Mail
{
	public class M4Sender
	{
		public int? DocSearchId { get; private set; }

		public string Email { get; private set; }

		public string Name { get; private set; }

		public static M4Sender FromEmailAndName(string email, string name)
		{
			Condition.Requires(email, nameof(email)).IsNotNullOrWhiteSpace();

			var match = Regex.Match(email, @"#F2PartyId=(?<F2PartyId>(\d+|null))#Email=(?<Email>(.+))", RegexOptions.IgnoreCase);

			var sender = new M4Sender
			{
			};

			var f2PartyGroup = match.Groups["F2PartyId"];
			if (f2PartyGroup.Success)
			{
				// The literal null form fails TryParse, so DocSearchId stays null.
				if (int.TryParse(f2PartyGroup.Value, out var f2PartyId))
				{
					if (f2PartyId > 0)
						sender.DocSearchId = f2PartyId;
				}
			}

			var emailGroup = match.Groups["Email"];

			// Without a match, the whole input is kept as the address with no id.
			// #F2PartyId=0#Email=x gives Email x and no id, because 0 is not positive.
			sender.Email = emailGroup.Success ? emailGroup.Value : email;
			sender.Name = name;

			return sender;
		}
	}
}
