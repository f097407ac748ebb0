/*
 * The two-argument form appends the location: ("Bad", "a/b") gives "Bad Location: a/b.".
 */
using System;

namespace F2ExtensionGenerator.Base.Specification
{
	public class ParserException : Exception
	{
		public ParserException(string message) : base(message)
		{ }

		public ParserException(string message, string path) : base(string.Format("{0} Location: {1}.", message, path))
		{ }
	}
}
