/*
 * Process-wide registries of transport providers, file providers and forced save-as providers,
 * each a static dictionary keyed by string. Registering under an existing key replaces the earlier
 * provider. Lookups return null on a miss, except GetTransportProvider, which throws. LoadFromFile
 * picks a file provider by the file's extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.CMail
{
	public static class CMailProviders
	{
		private static Dictionary<string, ICMTransportProvider> transportProviders = new();

		private static Dictionary<string, ICMFileProvider> fileProviders = new();

		private static Dictionary<string, ICMFileProvider> forcedSaveAsProviders = new();

		public static void RegisterTransportProvider(string name, ICMTransportProvider provider)
		{
			transportProviders[name] = provider;
		}

		public static void RegisterFileProvider(string fileFormat, ICMFileProvider provider)
		{
			fileProviders[fileFormat] = provider;
		}

		public static void RegisterFileProvider(ICMFileProvider provider)
		{
			// One provider is stored under both its extension and its MIME type, so
			// GetFileProvider finds it by either.
			fileProviders[provider.FileExtension] = provider;
			fileProviders[provider.MimeType] = provider;
		}

		public static void ForceSaveAsProvider(string fileFormat, ICMFileProvider provider)
		{
			forcedSaveAsProviders[fileFormat] = provider;
		}

		public static ICMTransportProvider TryGetTransportProvider(string name)
		{
			transportProviders.TryGetValue(name, out var value);
			return value;
		}

		public static ICMTransportProvider GetTransportProvider(string name)
		{
			if (!transportProviders.TryGetValue(name, out var value))
			{
				throw new ApplicationException($"Unknown transport-provider: {name}. "
					+ $"The following providers are registered: {transportProviders.Keys.Join(", ")}");
			}

			return value;
		}

		public static ICMFileProvider GetFileProvider(string mimeTypeOrFileExt)
		{
			if (string.IsNullOrEmpty(mimeTypeOrFileExt))
				return null;

			// The key is lowercased but the dictionary compares case-sensitively. Only keys
			// registered in lowercase can match, e.g. "MESSAGE/RFC822" finds an entry stored as
			// "message/rfc822".
			fileProviders.TryGetValue(mimeTypeOrFileExt.ToLower(), out var value);
			return value;
		}

		public static ICMFileProvider GetForcedSaveAsProvider(string mimeTypeOrFileExt)
		{
			// No lowercasing happens here, so the key must match its registered form exactly. A
			// null key throws from Dictionary.
			forcedSaveAsProviders.TryGetValue(mimeTypeOrFileExt, out var value);
			return value;
		}

		public static ICMMail LoadFromFile(string filePath)
		{
			// Path.GetExtension keeps the leading dot, so "mail.EML" looks up ".eml". A path
			// without an extension gives an empty string, and the method returns null.
			var fileProvider = GetFileProvider(Path.GetExtension(filePath));
			if (fileProvider == null)
				return null;

			return fileProvider.LoadFromFile(filePath, null);
		}
	}
}
