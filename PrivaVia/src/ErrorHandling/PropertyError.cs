/*
 * Serializable pairing of a property name with a formatted message. Only derived types can change
 * the name, and ToString returns the message text.
 */
using System;
using PrivaVia.StringUtility;

namespace PrivaVia.ErrorHandling
{
	[Serializable]
	public class PropertyError
	{
		private string _PropertyName;
		private FormatedString _message;

		public string PropertyName
		{
			get { return _PropertyName; }
			protected set { _PropertyName = value; }
		}

		public FormatedString Message
		{
			get { return _message; }
			set { _message = value; }
		}

		public PropertyError(string propertyName, FormatedString message)
		{
			PropertyName = propertyName;
			Message = message;
		}

		public override string ToString()
		{
			return Message.ToString();
		}
	}
}
