using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;

namespace PrivaVia.ErrorHandling
{
	/// <summary>
	/// PdfConverterExceptions are thrown by all PdfConverters (currently PdfConverterEvents and Pdf2Img) 
	/// if they fail to convert a pdf-file.
	/// 
	/// The property RestartRequired is typically set true if the pdf-converter is reported to have died,
	/// in which case we should call Restart on the pdf-converter to restart it.
	/// </summary>
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class PdfConverterException : ApplicationException
	{
		public bool RestartRequired { get; set; }

		public PdfConverterException()
		{
		}

		/// <summary>
		/// restartRequired defaults to false, so a restart is only requested when the thrower asks
		/// for it explicitly.
		/// </summary>
		public PdfConverterException(string message, Exception innerException = null, bool restartRequired = false)
			: base(message, innerException)
		{
			RestartRequired = restartRequired;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written with the base data so RestartRequired survives serialization; the key must
			// match the one read in the deserialization constructor.
			info.AddValue("RestartRequired", RestartRequired);
		}

		protected PdfConverterException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			RestartRequired = info.GetBoolean("RestartRequired");
		}
	}
}
