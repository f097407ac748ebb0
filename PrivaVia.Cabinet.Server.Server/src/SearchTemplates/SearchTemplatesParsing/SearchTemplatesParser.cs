/*
 * Loads search template definitions from XML .config files found anywhere under the configured
 * templates directory. Each file is validated against SearchTemplate.xsd. The templates from all
 * files are collected into one dictionary keyed by template Id. The dictionary then replaces the
 * cached set in a single assignment. A file that fails parsing, validation or resource lookup is
 * logged and skipped, and scanning continues with the next file. Deserialization shares one lazily
 * created XmlSerializer, guarded by a static lock object.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing;
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
	public class SearchTemplatesParser : FileWatchParser<string, SearchTemplateDefinition>
	{
		private static ILog Logger = LogManager.GetLogger(typeof(SearchTemplatesParser));

		/// <summary>
		/// Runs once before the type is first used. It makes the shared watcher react to
		/// subdirectories, matching the recursive scan in Parse.
		/// </summary>
		static SearchTemplatesParser()
		{
			Watcher.IncludeSubdirectories = true;
			FileExtension = ".config";
		}

		public SearchTemplatesParser()
		{
			SetPathAndDefaultValueDir((string)SearchTemplatesAppSettings.Dir);
			string schemaDir = (string)SearchTemplatesAppSettings.SchemaDir;
			// With the default empty SchemaDir, SchemaPath equals DirectoryPath. The ?? operator
			// only guards against a null setting value.
			SchemaPath = Path.Combine(DirectoryPath, schemaDir ?? "");
		}

		protected override void Parse()
		{
			// The templates are collected into a fresh dictionary, so readers of the cache never
			// see a half-filled set.
			var newTemplates = new Dictionary<string, SearchTemplateDefinition>();
			Logger.DebugFormat("Parse search templates - scanning directory '{0}'.", DirectoryPath);
			if (Directory.Exists(DirectoryPath))
			{
				var settings = CreateXmlReaderSettings("SearchTemplate.xsd", SchemaPath, "Search templates");
				foreach (var filename in Directory.EnumerateFiles(DirectoryPath, ExtensionWildCard, SearchOption.AllDirectories))
				{
					Logger.DebugFormat("Parse search templates file '{0}'.", filename);
					try
					{
						var templatesDef = ParseSearchTemplatesFile(filename, settings);
						if (templatesDef != null && templatesDef.Templates != null && templatesDef.Templates.Any())
						{
							foreach (var template in templatesDef.Templates)
							{
								// The first template read with a given Id wins. Later duplicates
								// are only logged, and which one comes first depends on file
								// enumeration order.
								if (newTemplates.ContainsKey(template.Id))
									Logger.Warn($"A search template with the id '{template.Id}' is already added");
								else
									newTemplates.Add(template.Id, template);
							}
						}
					}
					catch (ParserException e)
					{
						Logger.Warn(e.Message, e);
					}
					catch (ValidationException e)
					{
						Logger.Warn(e);
					}
					catch (MissingResourceException e)
					{
						Logger.Warn(e.Message, e);
					}
				}
			}

			// Assigned even when the directory does not exist, so removing the directory clears
			// all templates.
			LocalCache = newTemplates;
		}

		private SearchTemplatesDefinition ParseSearchTemplatesFile(string filename, XmlReaderSettings settings)
		{
			return Deserialize<SearchTemplatesDefinition>(filename, TemplatesSerializer, TemplatesSerializerLock, settings);
		}

		#region Templates serialization
		private static Object TemplatesSerializerLock = new Object();

		private static XmlSerializer _templatesSerializer;

		/// <summary>
		/// Built once on first access and then reused for every file.
		/// </summary>
		private static XmlSerializer TemplatesSerializer
		{
			get
			{
				if (_templatesSerializer == null)
				{
					_templatesSerializer = new XmlSerializer(typeof(SearchTemplatesDefinition));
				}
				return _templatesSerializer;
			}
		}
		#endregion
	}
}
