/*
 * Writes a merge-field Hashtable as StgHashTableSerializer text, either to a UTF-16 file it
 * overwrites or to any TextWriter, and parses such text back into a Hashtable.
 */
using System.Collections;
using System.IO;
using System.Text;
using PrivaVia.Utility;
namespace PrivaVia.Cabinet.Server.Server
{
	public class MergeFieldDumper
	{
		public static void DumpMergeFields(string outputFile, Hashtable data)
		{
			using (TextWriter w = new StreamWriter(outputFile, false, Encoding.Unicode))
			{
				DumpMergeFields(w, data);
			}
		}

		public static void DumpMergeFields(TextWriter w, Hashtable data)
		{
			string text = StgHashTableSerializer.ConvertHashtableToString(data);
			w.Write(text);
		}

		public static Hashtable ReadDumpFile(string data)
		{
			return StgHashTableSerializer.ConvertStringToHashtable(data);
		}
	}

}
