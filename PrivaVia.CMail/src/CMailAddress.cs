/*
 * Extension methods that turn mail address objects into display strings. GetAddressNameList
 * formats each address in a collection through GetNameAddress. When `dispose` is true, each method
 * disposes its own argument in a `finally` block, so disposal happens even if formatting throws.
 */
using System.Collections.Generic;


namespace PrivaVia.CMail
{
	public static class CMailAddress
	{
		public static string GetNameAddress(this ICMAddress address, string format = @"{0} <{1}>", bool dispose = false)
		{
			try
			{
				string name = address.Name;
				string smtpAddress = CMailUtils.TrimAddressesOfSourroundingCharacters(address.SMTPAddress, '\'');
				// A missing name, or a name that equals the raw SMTP address, returns the bare
				// address. Otherwise the name "Ann" and the address "'ann@x'" give "Ann <ann@x>".
				if (string.IsNullOrEmpty(name) || name == address.SMTPAddress)
					return smtpAddress;

				return string.Format(format, name, smtpAddress);
			}
			finally
			{
				if (dispose && address != null) { address.Dispose(); }
			}
		}
	}

	public static class CMailAddresses
	{
		public static List<string> GetAddressNameList(this ICMAddresses addresses, string format = @"{0} <{1}>", bool dispose = false)
		{
			List<string> result = new List<string>();
			try
			{
				foreach (ICMAddress address in addresses)
				{
					// Each enumerated address is disposed right after it is formatted, whatever
					// the `dispose` argument says; that argument covers only the collection.
					result.Add(address.GetNameAddress(format, true));
				}
			}
			finally
			{
				if (dispose && addresses != null) { addresses.Dispose(); }
			}

			return result;
		}
	}
}
