/*
 * Extension methods that reach an attachment's content as bytes or as a stream. Each method first
 * tries the data-capable interface and the stream-capable interface. Otherwise it saves the
 * attachment to a temp file from CMailUtils. IsImage checks the file extension against a
 * configurable set of image extensions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.CMail
{
	public static class CMailAttachment
	{
		public static byte[] GetData(this ICMAttachment attachment)
		{
			if (attachment is ICMDataAttachment)
				return (attachment as ICMDataAttachment).GetData();
			if (attachment is ICMStreamAttachment)
				using (var stream = (attachment as ICMStreamAttachment).GetStream())
				{
					var length = stream.Length;
					MemoryStream memoryStream;
					// A stream that is already a MemoryStream is used as is. Any other stream is
					// copied into a buffer presized to its length when that length fits in an int.
					// When the length is zero or too large, the buffer starts at 1 MiB and grows
					// as needed.
					if (stream is MemoryStream)
						memoryStream = (MemoryStream)stream;
					else if (length > 0 && length <= Int32.MaxValue)
						memoryStream = new MemoryStream((int)length);
					else
						memoryStream = new MemoryStream(1048576);
					if (!ReferenceEquals(memoryStream, stream))
						stream.CopyTo(memoryStream);
					// When the buffer is exactly full, its backing array is returned without a
					// copy. Otherwise ToArray trims the spare capacity, so the result never
					// carries trailing unused bytes.
					return memoryStream.Length == memoryStream.Capacity ? memoryStream.GetBuffer() : memoryStream.ToArray();
				}


			// The temp name keeps the attachment's extension. A failed delete is ignored, so the
			// bytes are still returned.
			var tmpName = CMailUtils.GetTempFileName(attachment.FileName);
			attachment.SaveAsFile(tmpName);
			var retVal = File.ReadAllBytes(tmpName);
			try { File.Delete(tmpName); }
			catch (Exception) { }
			return retVal;
		}

		public static Stream GetStream(this ICMAttachment attachment)
		{
			if (attachment is ICMStreamAttachment)
				return (attachment as ICMStreamAttachment).GetStream();
			else if (attachment is ICMDataAttachment)
				return new MemoryStream((attachment as ICMDataAttachment).GetData());
			else
			{
				var tmpName = CMailUtils.GetTempFileName(attachment.FileName);
				attachment.SaveAsFile(tmpName);
				// The caller owns this stream, and closing it removes the temp file.
				return new DeleteOnCloseFileStream(tmpName, FileMode.Open);
			}
		}

		/// <summary>
		/// FileStream that deletes its file after closing. A delete failure is swallowed, so
		/// closing never throws for that reason.
		/// </summary>
		private class DeleteOnCloseFileStream : FileStream
		{
			private string path;

			public DeleteOnCloseFileStream(string path, FileMode mode)
				: base(path, mode)
			{
				this.path = path;
			}

			public override void Close()
			{
				base.Close();
				try
				{
					System.IO.File.Delete(path);
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Setting keyed "ValidInlineExtentions". A configured string array becomes a
		/// case-insensitive set. The built-in default set is also case-insensitive, so ".PNG"
		/// matches ".png".
		/// </summary>
		private static AppSetting<string[], HashSet<string>> validInlineExtentions =
			new(
				"ValidInlineExtentions",
				value => new HashSet<string>(value, StringComparer.InvariantCultureIgnoreCase),
				new HashSet<string>(
					new[] { ".png", ".tif", ".tiff", ".tiff2", ".bmp", ".jpeg", ".jpeg2", ".jpg", ".gif" },
					StringComparer.InvariantCultureIgnoreCase
				)
			);

		public static bool IsImage(this ICMAttachment attachment)
		{
			var ext = "";
			// If reading the extension throws, the empty string is looked up instead.
			try { ext = Path.GetExtension(attachment.FileName); }
			catch { }
			return validInlineExtentions.Value.Contains(ext);
		}
	}
}
