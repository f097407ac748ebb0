using System;

namespace PrivaVia.Product.F2.Common.Templates {
	/// <summary>
	/// This exception is thrown if a Template fails to MERGE.
	/// </summary>
	public class TemplateMergeErrorsException : ApplicationException {

		/// <summary>
		/// Instantiates a new <see cref="TemplateMergeErrorsException"/> instance, with no parameters.
		/// </summary>
		public TemplateMergeErrorsException () : base () {
		}

		/// <summary>
		/// Instantiates a new <see cref="TemplateMergeErrorsException"/> instance, with a simple message.
		/// </summary>
		/// <param name="message" type="string">
		///     <para>
		///         Exception message.
		///     </para>
		/// </param>
		public TemplateMergeErrorsException (string message) : base (message) {
		}

		/// <summary>
		/// Instantiates a new <see cref="TemplateMergeErrorsException"/> instance, with a simple message and
		/// a reference to an inner exception.
		/// </summary>
		/// <param name="message" type="string">
		///     <para>
		///         Exception message.
		///     </para>
		/// </param>
		/// <param name="innerException" type="Exception">
		///     <para>
		///         Reference to the inner exception causing this one.
		///     </para>
		/// </param>
		public TemplateMergeErrorsException (string message, Exception innerException) : base (message, innerException) {
		}
	}
}
