using System;

namespace PrivaVia.Localization
{
	/// <summary>
	/// Marks a class for the check of its calls to the localizer: Ignore leaves the class out of
	/// the check, UnreachableExceptions says that the texts of its exceptions are not shown to users.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class LocalizeCallsAttribute : Attribute
	{
		public bool Ignore { get; set; }

		public bool UnreachableExceptions { get; set; }
	}
}
