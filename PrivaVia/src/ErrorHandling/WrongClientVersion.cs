/*
 * Exception whose message is built with string.Format. It carries a settable
 * RequiredClientVersion, which is saved and restored under a type-prefixed key during
 * serialization.
 */
using System;
using System.Runtime.Serialization;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class WrongClientVersion : ApplicationException
	{
		/// <summary>
		/// No constructor sets this; callers assign it after construction.
		/// </summary>
		public string RequiredClientVersion { get; set; }

		public WrongClientVersion()
		{
		}

		public WrongClientVersion(string msg, params object[] p)
			: base(string.Format(msg, p))
		{
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("WrongClientVersion_RequiredClientVersion", RequiredClientVersion);
		}

		protected WrongClientVersion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			RequiredClientVersion = info.GetString("WrongClientVersion_RequiredClientVersion");
		}
	}
}
