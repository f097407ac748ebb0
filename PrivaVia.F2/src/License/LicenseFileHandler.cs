using System;
using System.Collections.Generic;
using System.IO;

namespace PrivaVia.F2.License
{
	/// <summary>
	/// Reads F2 licence files: one "Name=Value" setting a line ('#' starts a comment line), and
	/// the licence key that signs them.
	/// Stand-in for the key check: the licence key is verified with the maker's signing key, which
	/// this repository does not hold, so <see cref="VerifyLicenseFile"/> refuses every file.
	/// </summary>
	public static class LicenseFileHandler
	{
		/// <summary>
		/// True only for a file whose licence key verifies; as no key can be verified here, always false.
		/// </summary>
		public static bool VerifyLicenseFile(string path)
		{
			return false;
		}

		/// <summary>
		/// The settings of the file, by name (case-insensitive); a later line wins over an earlier.
		/// </summary>
		public static Dictionary<string, string> ParseLicenseFile(string path)
		{
			var settings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			foreach (var rawLine in File.ReadAllLines(path))
			{
				var line = rawLine.Trim();
				var separator = line.IndexOf('=');
				if (line.Length == 0 || line.StartsWith("#") || separator <= 0)
					continue;
				settings[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
			}
			return settings;
		}
	}
}
