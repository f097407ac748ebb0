/*
 * Reads records of T from a delimited file with a given encoding and returns a success flag with
 * the list; T needs a parameterless constructor.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace PrivaVia.Utility
{
	public interface ICsvReader
	{
		(bool success, List<T> records) TryReadFromFile<T>(string pathToFile, Encoding encoding, char delimiter) where T : new();
	}
}
