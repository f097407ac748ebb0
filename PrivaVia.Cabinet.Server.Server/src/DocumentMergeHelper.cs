/*
 * Merges a data table into a Word template and returns the resulting bytes. The engine is chosen
 * per template or, for Default, by the "MergeEngine" app setting. None returns the template file
 * as it is. Both OpenXML engines run WordTemplateMerger into a temporary file and differ only in
 * where phrases come from. Phrases also depend on the AdvancedDocumentProduction license; without
 * it only dollar fields are merged. AllDatesToShortDateString is a separate static helper that
 * formats dates in merge data before merging.
 */
using PrivaVia.OpenXml.Merge;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using PrivaVia.Windows.FileHandling;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server
{
	public class DocumentMergeHelper
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(DocumentMergeHelper));
		/// <summary>
		/// Only read when a template asks for TemplateMergeEngineType.Default; see
		/// ResolveMergeEngineType.
		/// </summary>
		private static readonly AppSetting<MergeEngines> MergeEngine = new AppSetting<MergeEngines>("MergeEngine", MergeEngines.OpenXMLMerger);

		/// <summary>
		/// Builds a new table and leaves the input unchanged. DateTime values become short date
		/// strings in the current culture. Each List&lt;Hashtable&gt; is converted table by table,
		/// recursively. Any other value is copied as it is. Nested tables always get case-sensitive
		/// keys, because the recursive call passes false whatever ignoreCase is. For example, a
		/// value holding a list of two tables comes back as a new list of two converted tables.
		/// </summary>
		public static Hashtable AllDatesToShortDateString(Hashtable mergeData, bool ignoreCase = false)
		{
			Hashtable result;
			if(ignoreCase)
				result = new Hashtable(mergeData.Count, StringComparer.CurrentCultureIgnoreCase);
			else
				result = new Hashtable(mergeData.Count);
			foreach(var key in mergeData.Keys)
			{
				object valueObj = mergeData[key], formattedValue;
				if(valueObj is DateTime)
					formattedValue = ((DateTime)valueObj).ToShortDateString();
				else if(valueObj is List<Hashtable>)
				{
					List<Hashtable> myHashes = (List<Hashtable>)valueObj;
					formattedValue = myHashes.Select(h => AllDatesToShortDateString(h, false)).ToList();
				}
				else
					formattedValue = valueObj;
				result[key] = formattedValue;
			}
			return result;
		}

		/// <summary>
		/// None reports every file type as unsupported, because that engine does no merging. Both
		/// OpenXML engines leave the decision to WordTemplateMerger.
		/// </summary>
		public bool FileExtensionSupported(string filetype, TemplateMergeEngineType mergeEngineOverride)
		{
			MergeEngines mergeEngine = ResolveMergeEngineType(mergeEngineOverride);
			switch(mergeEngine)
			{
				case MergeEngines.None:
					return false;
				case MergeEngines.OpenXMLMerger:
				case MergeEngines.OpenXMLMergerPhraseArchiveFile:
					return WordTemplateMerger.IsFileTypeSupported(filetype);
				default:
					throw new ArgumentException($"Unknown mergeengine {mergeEngine}");
			}
		}

		/// <summary>
		/// For None, the template bytes are returned untouched and the merge data is ignored.
		/// Otherwise the merger's error messages are carried in the result.
		/// </summary>
		public MergeResult Merge(string templateFilePath, Hashtable mergeData,
			bool postponeMergeKeyWord = true,
			List<string> postponedMergePrefixes = null,
			TemplateMergeEngineType mergeEngineOverride = TemplateMergeEngineType.Default,
			bool replaceSignatures = false)
		{
			MergeEngines mergeEngine = ResolveMergeEngineType(mergeEngineOverride);

			switch(mergeEngine)
			{
				case MergeEngines.None:
					return new MergeResult(File.ReadAllBytes(templateFilePath));
				case MergeEngines.OpenXMLMergerPhraseArchiveFile:
					return MergeWithOpenXML(templateFilePath, mergeData, postponeMergeKeyWord, postponedMergePrefixes,
						OpenXMLPhraseEngineTypes.SinglePhraseArchiveEngine, replaceSignatures);
				case MergeEngines.OpenXMLMerger:
					return MergeWithOpenXML(templateFilePath, mergeData, postponeMergeKeyWord, postponedMergePrefixes,
						OpenXMLPhraseEngineTypes.PhraseAdministrationEngine, replaceSignatures);
				default:
					throw new ArgumentException($"Unexpected value for MergeEngine");
			}
		}

		/// <summary>
		/// ErrorMessages is never null, since a null list is replaced with an empty one, so
		/// HasError can be read without a null check.
		/// </summary>
		public class MergeResult
		{
			public byte[] Content { get; }
			public List<string> ErrorMessages { get; }
			public bool HasError => ErrorMessages.Any();

			public MergeResult(byte[] content, List<string> errorMessages = null)
			{
				Content = content;
				ErrorMessages = errorMessages ?? new List<string>();
			}
		}

		/// <summary>
		/// Converts the per-template choice into the private engine enum. Only Default depends on
		/// configuration.
		/// </summary>
		private MergeEngines ResolveMergeEngineType(TemplateMergeEngineType selectedForTemplate)
		{
			switch(selectedForTemplate)
			{
				case TemplateMergeEngineType.Default:
					return (MergeEngines)MergeEngine;
				case TemplateMergeEngineType.OpenXMLMerger:
					return MergeEngines.OpenXMLMerger;
				case TemplateMergeEngineType.OpenXMLMergerPhraseArchiveFile:
					return MergeEngines.OpenXMLMergerPhraseArchiveFile;
				case TemplateMergeEngineType.None:
					return MergeEngines.None;
				default:
					throw new ApplicationException("Unknown value of TemplateMergeEngineType");
			}
		}

		private MergeResult MergeWithOpenXML(string templateFilePath, Hashtable mergeData, bool postponeMergeKeyWord,
			List<string> postponedMergePrefixes, OpenXMLPhraseEngineTypes phraseEngineType, bool replaceSignatures)
		{
			logger.Debug($"Using {nameof(MergeEngines.OpenXMLMerger)}");

			WordTemplateMerger.AssertFileTypeIsSupported(templateFilePath);
			IPhraseEngine phraseEngine = GetPhraseEngine(phraseEngineType);
			WordTemplateMerger openXMLMerger = new WordTemplateMerger(phraseEngine)
			{
				IntFormat = F2GeneralServerAppSettings.IntFormat,
				DecimalFormat = F2GeneralServerAppSettings.DecimalFormat,
				DoubleFormat = F2GeneralServerAppSettings.DoubleFormat,
			};
			// When GetPhraseEngine returns null because the license is missing, the Phrases flag
			// is cleared so only dollar fields are merged.
			WordTemplateMerger.MergeFeatures mergeFeatures = WordTemplateMerger.MergeFeatures.DollarFields |
				WordTemplateMerger.MergeFeatures.Phrases;
			if(phraseEngine == null)
				mergeFeatures &= ~WordTemplateMerger.MergeFeatures.Phrases;

			// The merger writes to a file path, so its output is read back into memory before the
			// using block disposes the temporary file.
			using(TemporaryFile tempFile = new TemporaryFile())
			{
				var mergeResult = openXMLMerger.Merge(
					templateFilePath, tempFile.FilePath, mergeData, postponeMergeKeyWord,
					postponedMergePrefixes, mergeFeatures, replaceSignatures);
				return new MergeResult(File.ReadAllBytes(tempFile.FilePath), mergeResult.ErrorMessages);
			}
		}

		/// <summary>
		/// The license is checked on every call. The phrase archive engine is a shared cached
		/// instance, while phrase administration builds a new engine over the database content
		/// provider each time.
		/// </summary>
		private IPhraseEngine GetPhraseEngine(OpenXMLPhraseEngineTypes phraseEngineType)
		{
			var licenseService = new License.LicenseService();
			var license = licenseService.LicenseInformation;
			var isAdvDocProdLicensed = license.AdvancedDocumentProductionLicensed;

			if(!isAdvDocProdLicensed)
			{
				logger.Debug("No license for AdvancedDocumentProduction, so phrases are not supported.");
				return null;
			}
			else if(phraseEngineType == OpenXMLPhraseEngineTypes.SinglePhraseArchiveEngine)
			{
				logger.Debug("Phrases are taken from word-file on server ('phrasearchive')");
				return CachingSinglePhraseArchiveEngine.Instance;
			}
			else
			{
				logger.Debug("Phrases are taken from F2 database ('phraseadministration')");
				var phraseContentProvider = Templates.DatabasePhraseContentProvider.Instance;
				return new MultiPhraseFileEngine(phraseContentProvider);
			}
		}

		private enum MergeEngines
		{
			None = 0,
			OpenXMLMergerPhraseArchiveFile = 1,
			OpenXMLMerger = 2
		}

		private enum OpenXMLPhraseEngineTypes
		{
			SinglePhraseArchiveEngine,
			PhraseAdministrationEngine
		}

	}
}
