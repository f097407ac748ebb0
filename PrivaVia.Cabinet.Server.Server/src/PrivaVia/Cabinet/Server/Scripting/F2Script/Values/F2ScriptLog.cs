using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.Cabinet.Server.Scripting.IronRuby;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values
{
	public class F2ScriptLog : IValueMemberAccess, IDisposable
	{
		public F2ScriptLog()
		{
			// No byte-order mark, so only the written text lands in the buffer and decodes back
			// cleanly.
			LogEncoding = new UTF8Encoding(false);
		}

		public F2ScriptLogType Type => new F2ScriptLogType();
		ITypeMemberAccess IValueMemberAccess.Type => Type;
		F2.UIRules.Utility.Types.ExpressionType IValue.Type => Type;

		public int? LogSize => RubyAppSettings.CustomLogBufferSize;

		public byte[] LogBuffer { get; private set; }
		public MemoryStream LogBufferStream { get; private set; }

		public TextWriter LogWriter { get; private set; }

		public readonly Encoding LogEncoding;

		public Member GetMember(string member)
		{
			switch (member)
			{
				case "Write":
					return Member.Get(() => new WriteMethod(this));
				case "WriteLine":
					return Member.Get(() => new WriteLineMethod(this));
			}

			return null;
		}

		private void InitializeLog()
		{
			// Created once, on first write; after Dispose the next write allocates afresh.
			if (LogWriter != null) return;

			// The MemoryStream wraps a fixed array and cannot grow, so text beyond this size makes
			// the stream throw. The size is read only here, at first use. The writer flushes on
			// each write, so that throw comes from the script's own write and no text is left in
			// the writer for Dispose, or the finalizer, to flush into the full stream.
			LogBuffer = new byte[RubyAppSettings.CustomLogBufferSize];
			LogBufferStream = new MemoryStream(LogBuffer);
			LogWriter = new StreamWriter(LogBufferStream, LogEncoding) { AutoFlush = true };
		}

		public void Write(string str)
		{
			InitializeLog();
			LogWriter.Write(str);
		}

		public void WriteLine(string str)
		{
			InitializeLog();
			LogWriter.WriteLine(str);
		}

		public string TakeLogContent()
		{
			if (LogWriter == null) return "";

			// Flushed before reading Position, so Position counts all written text.
			LogWriter.Flush();
			var logContent = LogEncoding.GetString(LogBuffer, 0, (int)LogBufferStream.Position);
			// Rewinding lets later writes overwrite the old bytes; the Position bound on the next
			// read hides whatever is left past it.
			LogBufferStream.Seek(0, SeekOrigin.Begin);
			return logContent;
		}

		public object AccessMember(string member) => GetMember(member).Getter.Invoke();

		public class WriteMethod : IValueInvokable
		{
			public F2ScriptLog Log { get; }

			public WriteMethod(F2ScriptLog log)
			{
				Log = log;
			}

			public F2.UIRules.Utility.Calculation.Types.StandardInvokableType Type => F2ScriptLogType.Write;
			ITypeInvokable IValueInvokable.Type => Type;
			F2.UIRules.Utility.Types.ExpressionType IValue.Type => Type;
			public object Invoke(IReadOnlyList<object> args)
			{
				var content = ArgsValueConversion.ConvertValues<string>(args);
				
				Log.Write(content);

				// Returning the log lets script calls chain.
				return Log;
			}
		}

		public class WriteLineMethod : IValueInvokable
		{
			public F2ScriptLog Log { get; }

			public WriteLineMethod(F2ScriptLog log)
			{
				Log = log;
			}

			public F2.UIRules.Utility.Calculation.Types.StandardInvokableType Type => F2ScriptLogType.WriteLine;
			ITypeInvokable IValueInvokable.Type => Type;
			F2.UIRules.Utility.Types.ExpressionType IValue.Type => Type;
			public object Invoke(IReadOnlyList<object> args)
			{
				var content = ArgsValueConversion.ConvertValues<string>(args);

				Log.WriteLine(content);

				return Log;
			}
		}

		~F2ScriptLog()
		{
			Dispose();
		}

		public void Dispose()
		{
			LogWriter?.Dispose();
			LogWriter = null;

			LogBufferStream?.Dispose();
			LogBufferStream = null;
		}
	}
}
