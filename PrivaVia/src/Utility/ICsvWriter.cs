/*
 * Writes records of T to a delimited file with a given encoding.
 */
using System.Collections.Generic;
using System.Text;

namespace PrivaVia.Utility
{
	public interface ICsvWriter
	{
		void WriteToFile<T>(string pathToFile, IEnumerable<T> records, Encoding encoding, char delimiter);
	}
}
