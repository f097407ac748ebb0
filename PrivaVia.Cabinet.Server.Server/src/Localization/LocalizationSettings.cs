/*
 * Builds the relative paths of the three extract files from the configured directory. One leading
 * backslash is stripped so that a later combine with the base directory is not replaced by a
 * rooted path.
 */
using System.IO;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Localization
{
	public class LocalizationSettings
	{
		public string LocalizeFileDir
		{
			get { return LocalizationAppSettings.LocalizeFileDir; }
		}

		public string ExtractFilePath
		{
			get
			{
				var path = Path.Combine(LocalizeFileDir, "extract.txt");

				// Example: a directory of \Loc gives \Loc\extract.txt, which becomes
				// Loc\extract.txt.
				if (path.StartsWith("\\"))
					path = path.Remove(0, 1);

				return path;
			}
		}

		public string ClientExtractFilePath
		{
			get
			{
				var path = Path.Combine(LocalizeFileDir, "client-extract.txt");

				if (path.StartsWith("\\"))
					path = path.Remove(0, 1);

				return path;
			}
		}

		public string ServerExtractFilePath
		{
			get
			{
				var path = Path.Combine(LocalizeFileDir, "server-extract.txt");

				if (path.StartsWith("\\"))
					path = path.Remove(0, 1);

				return path;
			}
		}
	}
}
