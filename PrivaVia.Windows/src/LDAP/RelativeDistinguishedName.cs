#region Using directives

using System;
using System.Diagnostics.CodeAnalysis;

#endregion

namespace PrivaVia.Windows.LDAP
{
	/// <summary>
	/// Represents an LDAP relative distinguished name component (e.g. CN=Users), which stores a attributeType-value pair
	/// </summary>
	public struct RelativeDistinguishedName
	{
		/// <summary>
		/// Gets the type of the attribute for this relative-distinguished name and value
		/// </summary>
		/// <value>
		/// The type of the attribute.
		/// </value>
		public string AttributeType { get; private set; }

		/// <summary>
		/// Gets the value for this relative-distinguished name and attribute type
		/// </summary>
		/// <value>
		/// The value.
		/// </value>
		public string Value { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="RelativeDistinguishedName"/> structure
		/// </summary>
		/// <param name="attributeType">Type of the attribute.</param>
		/// <param name="value">The value.</param>
		public RelativeDistinguishedName(string attributeType, string value)
			: this()
		{
			// The attribute type is stored as given. LdapUtils compares it against "DC" ignoring
			// case.
			this.AttributeType = attributeType;
			this.Value = value;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance
		/// as a valid LDAP RelativeDinstinguishedName (e.g. CN=foo)
		/// </summary>
		/// <returns>
		/// A string that represents this instance.
		/// </returns>
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.String.Concat(System.String,System.String)", Justification = "This is not passed as a localized setting")]
		public override string ToString()
		{
			// Only the value is escaped; the attribute type is written exactly as stored.
			return this.AttributeType + "=" + LDAP.LdapUtils.EscapeRDNValue(this.Value);
		}
	}
}
