/*
 * Wraps a stream so that one byte can be pushed back. Setting PushBackByte makes the next Read
 * return that byte first and then continue from the base stream. Seeking, writing and flushing
 * throw NotSupportedException, and Length and Position account for the pending byte. Disposing the
 * wrapper disposes the base stream.
 */
using System;
using System.IO;

using PrivaVia.Log;

namespace PrivaVia.Utility
{
public class PushBackStream : Stream
{
	#region "Constructors"

	public PushBackStream(Stream baseStream)
	{
		BaseStream = baseStream;
	}

	#endregion

	#region "Properties"

	private static readonly ILog _slogger = LogManager.GetLogger(typeof(PushBackStream));
	private ILog logger = _slogger;

	private string _traceLoggerName = typeof(PushBackStream).FullName;

	public string TraceLoggerName
	{
		get { return _traceLoggerName; }
		set
		{
			_traceLoggerName = value;
			logger = LogManager.GetLogger(value);
		}
	}
	public Stream BaseStream { get; set; }
	public byte? PushBackByte { get; set; }
	public override bool CanRead => BaseStream.CanRead;
	public override bool CanSeek => false;

	public override bool CanWrite => false;
	public override long Length => BaseStream.Length + (PushBackByte.HasValue ? 1 : 0);

	public override long Position
	{
		// A pending byte makes the reported position one less than the base stream's, so base 10
		// reads as 9.
		get => (BaseStream.Position - (PushBackByte.HasValue ? 1 : 0));
		set => throw new NotSupportedException();
	}
	#endregion

	#region "Methods"

	public override void Flush() => throw new NotSupportedException();

	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

	public override void SetLength(long value) => throw new NotSupportedException();

	public override int Read(byte[] buffer, int offset, int count)
	{
		if (count == 0)
			return 0;

		int bytesAddedFromPushBack;
        if (PushBackByte != null)
        {
            buffer[offset] = PushBackByte ?? 0;
            PushBackByte = null;
            if (count == 1)
                return 1;
            // The pushed byte fills buffer[offset] and the base stream fills the rest. Asking for
            // 4 bytes when the base has 3 left returns 4, and the base returning 0 still yields 1.
            bytesAddedFromPushBack = 1 + BaseStream.Read(buffer, offset + 1, count - 1);
        }
		else
        {
            bytesAddedFromPushBack = BaseStream.Read(buffer, offset, count);
        }

        return bytesAddedFromPushBack;
    }

	public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			BaseStream.Dispose();
		base.Dispose(disposing);
	}

	#endregion
}
}
