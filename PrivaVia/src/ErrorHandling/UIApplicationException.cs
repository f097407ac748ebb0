/*
 * Exception for errors shown in the user interface. It carries a list of Error entries, links to
 * further information, an error reason, a separate message for users, and flags saying whether the
 * message is HTML-escaped and localized. Each public constructor creates an empty link list.
 * Serialization saves the flags, errors and user message, but not the links or Reason.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;
using PrivaVia.StringUtility;
using PrivaVia.Utility;

namespace PrivaVia.ErrorHandling
{
	// ReSharper disable once RedundantExtendsListEntry
	[Serializable]
// ReSharper disable once InconsistentNaming
	public class UIApplicationException : ApplicationException, IHaveLinksForFurtherInformation, IHaveErrorReason, IHaveMessageForUsers
	{
		public bool HTMLEscaped;
		public bool Localized;

		private List<Link> MyLinks { get; set; }

		public string MessageForUsers { get; set; }

		private List<Error> _errors;

		public List<Error> Errors
		{
			get { return _errors; }
			set { _errors = value; }
		}

		/// <summary>
		/// Errors stays null here, unlike in the other public constructors.
		/// </summary>
		public UIApplicationException()
		{
			MyLinks = new List<Link>();
		}

		public UIApplicationException(string msg)
			: base(msg)
		{
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// Both texts are localized here, while the other string constructors use msg as given.
		/// </summary>
		public UIApplicationException(string msg, string messageForUsers)
			: base(FileLocalizer.Default.Localize(msg))
		{
			MessageForUsers = FileLocalizer.Default.Localize(messageForUsers);
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// Example: msg "Item {0} missing" with p = [7] gives "Item 7 missing". A call with exactly
		/// two strings binds to the messageForUsers overload instead.
		/// </summary>
		public UIApplicationException(string msg, params object[] p)
			: base(string.Format(msg, p))
		{
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// Reason is set after this(msg) has created the lists.
		/// </summary>
		public UIApplicationException(ErrorReason reason, string msg)
			: this(msg)
		{
			Reason = reason;
		}

		public UIApplicationException(ErrorReason reason, string msg, params object[] p)
			: this(msg, p)
		{
			Reason = reason;
		}

		public UIApplicationException(string msg, Exception innerException)
			: base(msg, innerException)
		{
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// The flags are only recorded; the message is formatted the same way as without them.
		/// </summary>
		public UIApplicationException(bool htmlEscaped, bool localized, string msg, params object[] p)
			: base(string.Format(msg, p))
		{
			HTMLEscaped = htmlEscaped;
			Localized = localized;
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// The flags are copied from the FormatedString, so they describe the text passed to the
		/// base.
		/// </summary>
		public UIApplicationException(FormatedString msg)
			: base(msg.ToString())
		{
			HTMLEscaped = msg.HtmlEncoded;
			Localized = msg.Localized;
			Errors = new List<Error>();
			MyLinks = new List<Link>();
		}

		public UIApplicationException(FormatedString msg, StatusCode code)
			: base(msg.ToString())
		{
			HTMLEscaped = msg.HtmlEncoded;
			Localized = msg.Localized;
			// This shares the StatusCode's list rather than copying it, so adding errors here also
			// changes that list.
			Errors = code.Errors;
			MyLinks = new List<Link>();
		}

		/// <summary>
		/// The message is empty; the detail lives in the single Errors entry.
		/// </summary>
		public UIApplicationException(Error e)
			: base("")
		{
			Errors=new List<Error>();
			Errors.Add(e);
			MyLinks = new List<Link>();
		}

		public UIApplicationException(PropertyError pe)
			: base("")
		{
			Errors = new List<Error>();
			// Wraps the property error in an Error, so Errors holds only one kind of entry.
			Errors.Add(new Error(pe));
			MyLinks = new List<Link>();
		}

		protected UIApplicationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			HTMLEscaped = info.GetBoolean("HTMLEscaped");
			Localized = info.GetBoolean("Localized");
			// These keys must match those written in GetObjectData.
			_errors = (List<Error>)info.GetValue("_errors", typeof(List<Error>));
			MessageForUsers = (string)info.GetValue("MessageForUsers", typeof(string));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("HTMLEscaped", HTMLEscaped);
			info.AddValue("Localized", Localized);
			info.AddValue("_errors", _errors);
			info.AddValue("MessageForUsers", MessageForUsers);
		}

		#region IHaveLinksForFurtherInformation Members

		public IList<Link> Links
		{
			// Returns the live list, so adding to it changes this exception's links.
			get { return MyLinks; }
		}

		#endregion

		#region IHaveErrorReason Members

		public ErrorReason Reason { get; set; }

		#endregion
	}
}
