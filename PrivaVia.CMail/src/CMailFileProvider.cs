/*
 * Extension methods that load a mail from a stream, a byte array or a string through a file
 * provider. Each method calls the provider's direct stream or string loader when the provider has
 * one. Otherwise a stream goes through a temp file, and a string goes through encoded bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace PrivaVia.CMail
{
	public static class CMailFileProvider
	{
		public static ICMMail LoadFromStream(this ICMFileProvider provider, Stream stream, ICMSession session = null)
		{
			if (provider is ICMFileStreamProvider)
				return (provider as ICMFileStreamProvider).LoadFromStream(stream, session);
			else
			{
				// The random name gets the provider's extension so LoadFromFile can recognise the
				// format, e.g. "x1y2.abc" plus "." plus FileExtension.
				var filePath = Path.Combine(CMailUtils.GetTempDir(), Path.GetRandomFileName() + "." + provider.FileExtension);
				try
				{
					// CreateNew throws rather than overwrite if the random name already exists.
					// The writer is closed before loading so the provider can open the file.
					using (var fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
					{
						stream.CopyTo(fs);
					}

					return provider.LoadFromFile(filePath, session);
				}
				finally
				{
					// The temp file is removed whether loading succeeded or threw, and a delete
					// error is ignored.
					try { File.Delete(filePath); }
					catch { }
				}
			}
		}

		public static ICMMail LoadFromByteArray(this ICMFileProvider provider, byte[] data, ICMSession session = null)
		{
			return provider.LoadFromBytes(data, session);
		}

		public static ICMMail LoadFromString(this ICMFileProvider provider, string str, ICMSession session)
		{
			// Passes a null encoding, so the other overload falls back to Encoding.Default.
			return LoadFromString(provider, str, (Encoding)null, session);
		}

		public static ICMMail LoadFromString(this ICMFileProvider provider, string str, Encoding encoding = null, ICMSession session = null)
		{
			if (provider is ICMFileStringProvider)
			{
				return (provider as ICMFileStringProvider).LoadFromString(str, session);
			}
			else
			{
				// The string is encoded with the given encoding, or Encoding.Default when none is
				// given, and then handed to the byte-array loader.
				if (encoding == null) encoding = Encoding.Default;
				var bytes = encoding.GetBytes(str);
				
				return LoadFromByteArray(provider, bytes, session);
			}
		}
	}
}
