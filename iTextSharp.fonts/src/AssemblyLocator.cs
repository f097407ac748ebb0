namespace iTextSharp.fonts {
	using System.Reflection;
	
	/// <summary>
	/// A class that is necessary to locate the correct assembly.
	/// </summary>
	public static class AssemblyLocator {
		/** A property for locating the assembly. */
		public static Assembly Assembly {
			get {
				// Resolves to whichever assembly compiles this class, so embedded font resources
				// load from there.
				return typeof(AssemblyLocator).Assembly;
			}
		}
	}
}
