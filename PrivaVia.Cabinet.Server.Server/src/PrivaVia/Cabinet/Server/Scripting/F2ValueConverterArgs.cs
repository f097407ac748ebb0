/*
 * Holds a single flag for script value conversion that only the two factories set. The default
 * factory turns it off; the other copies RubyScriptsExpectFieldValuesAsStrings from the given
 * guide arguments.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;

namespace PrivaVia.Cabinet.Server.Scripting
{
	public class F2ValueConverterArgs
	{
		public bool DoBackwardsCompatibilityFieldValueAsStringConversion { get; private set; }

		public static F2ValueConverterArgs CreateDefaultConverterArgs()
		{
			return new F2ValueConverterArgs()
			{
				DoBackwardsCompatibilityFieldValueAsStringConversion = false
			};
		}

		public static F2ValueConverterArgs CreateConverterArgs(GuideArgs args)
		{
			return new F2ValueConverterArgs()
			{
				DoBackwardsCompatibilityFieldValueAsStringConversion = args.RubyScriptsExpectFieldValuesAsStrings
			};
		}
	}
}
