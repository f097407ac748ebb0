/*
 * XML-serializable report of a parsing run: a total error count, errors not tied to any file, and
 * per-file error lists. GetOrAddFile finds a file entry by exact name or appends a new one, so
 * repeated calls for one name share its Errors list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PrivaVia.F2.StandaloneParser
{
	public class StandaloneParserResult
	{
		/// <summary>
		/// Callers set TotalErrors; adding errors to the lists does not update it.
		/// </summary>
		[XmlElement("TotalErrors")]
		public long TotalErrors { get; set; }

		[XmlArray("GlobalErrors")]
		[XmlArrayItem("Error")]
		public List<Error> GlobalErrors { get; set; }

		[XmlArray("Files")]
		public List<File> Files { get; set; }

		public StandaloneParserResult()
		{
			Files = new();
			GlobalErrors = new();
		}

		public File GetOrAddFile(string name)
		{
			var file = Files.FirstOrDefault(f => f.Name == name);
			if (file == null)
			{
				file = new File
				{
					Name = name,
				};

				Files.Add(file);
			}

			return file;
		}

		public class File
		{
			[XmlAttribute("Name")]
			public string Name { get; set; }

			[XmlArray("Errors")]
			public List<Error> Errors { get; set; }

			public File()
			{
				Errors = new();
			}
		}

		public class Error
		{
			[XmlElement("Message")]
			public string Message { get; set; }

			[XmlElement("Stacktrace")]
			public string StackTrace { get; set; }
		}
	}
}
