/*
 * Turns standalone phrase documents, supplied as bytes by a content provider, into
 * PhraseDefinition objects, and after replacement copies the styles and numberings those phrases
 * need into the target document. A run is bracketed by BeforeReplacingPhrases, which creates the
 * collection dictionaries, and AfterReplacingPhrases, which writes what was collected, saves,
 * closes the opened phrase documents and clears the cache. In between, TryGetPhraseDefinition
 * loads each phrase once. It opens the document from memory, rewrites its bookmark, image,
 * numbering and optionally style ids using counters shared across files, brackets the body's
 * paragraphs with marker text and cuts out the XML between the markers. AddPhraseDependencies
 * gathers the styles and numberings of each used phrase, keeping the first entry seen per key.
 */
using System.Text.RegularExpressions;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using System.Collections.Generic;
using System.Linq;
using System;

namespace PrivaVia.OpenXml.Merge
{
	/// <summary>
	/// Reads phrases from phrase files.
	/// </summary>
	public class MultiPhraseFileEngine : BasePhraseEngine, IPhraseEngine
	{
		private readonly IPhraseContentProvider phraseContentProvider;
		/// <summary>
		/// Phrase documents stay open until AfterReplacingPhrases because the returned definitions
		/// and the collected Style and Numbering elements still belong to them.
		/// </summary>
		private readonly List<WordprocessingDocument> documentsToClose;
		/// <summary>
		/// Keys compare case-insensitively, so "Intro" and "INTRO" share one entry; a null value
		/// records a phrase the provider could not supply.
		/// </summary>
		private readonly Dictionary<string, PhraseDefinition> phraseCache;

		/// <summary>
		/// Both dictionaries are created in BeforeReplacingPhrases, so that method must run before
		/// AddPhraseDependencies can add to them.
		/// </summary>
		private Dictionary<string, Style> stylesToCopy;
		private Dictionary<string, Numbering> numberingsToCopy;

		/// <summary>
		/// ChangeStyleIds makes ReadPhraseDefinitionFromFile renumber each phrase file's style ids;
		/// KeepStyleIds leaves them as authored.
		/// </summary>
		public enum StyleBehaviourType { ChangeStyleIds, KeepStyleIds }

		public StyleBehaviourType StyleBehaviour { get; set; }

		/// <summary>	
		/// Initializes a new instance of the <see cref="MultiPhraseFileEngine"/> class.
		/// </summary>
		/// <param name="contentProvider">Provider of the phrase file contents.</param>
		public MultiPhraseFileEngine(IPhraseContentProvider contentProvider)
		{
			phraseContentProvider = contentProvider;
			documentsToClose = new List<WordprocessingDocument>();
			phraseCache = new Dictionary<string, PhraseDefinition>(StringComparer.InvariantCultureIgnoreCase);
			StyleBehaviour = StyleBehaviourType.ChangeStyleIds;
		}

        public void BeforeReplacingPhrases(MainDocumentPart targetDocument)
        {
			// Is called before the first call to TryGetPhraseDefinition
			stylesToCopy = new Dictionary<string, Style>();
			numberingsToCopy = new Dictionary<string, Numbering>();
			phraseContentProvider.BeforeReplacingPhrases();
		}

        public void AfterReplacingPhrases(MainDocumentPart targetDocument)
        {
			// Insert the collected styles and the numberings
			AddStyles(targetDocument, stylesToCopy);
			// Styles and numberings are added before the save so that the save includes them.
			AddNumberings(targetDocument, numberingsToCopy);

			// Save the changes of the target document
			targetDocument.Document.Save();

			// Closing waits until here because AddStyles has just cloned styles taken from these
			// documents.
			foreach (var openDoc in documentsToClose)
			{
				openDoc.Close();
				openDoc.Dispose();
			}

			documentsToClose.Clear();
			phraseCache.Clear();
			phraseContentProvider.AfterReplacingPhrases();
		}

		/// <summary>
		/// Returns the PhraseDefinition for a given phrase along with its content or null if
		/// the phrase can not be found.
		/// </summary>
		/// <param name="phraseName"></param>
		/// <returns></returns>
		protected override PhraseDefinition TryGetPhraseDefinition(string phraseName)
		{
			// A missing phrase is cached as null too, so the provider is asked only once per name
			// until AfterReplacingPhrases clears the cache.
			if (!phraseCache.ContainsKey(phraseName))
			{
				byte[] content = phraseContentProvider.GetPhraseDefinitionContent(phraseName);
				if (content != null)
					phraseCache[phraseName] = ReadPhraseDefinitionFromFile(phraseName, content);
				else phraseCache[phraseName] = null;
			}
			return phraseCache[phraseName];
		}
		private PhraseDefinition ReadPhraseDefinitionFromFile(string phraseName, byte[] content)
		{
			var mem = new MemoryStream();
			mem.Write(content, 0, content.Length);
			// With AutoSave off, closing the document later does not write these edits back into
			// the stream.
			var packageOpenSettings = new OpenSettings { AutoSave = false };
			var openDocument = mem.OpenAndRewriteHyperlinks(packageOpenSettings);
			documentsToClose.Add(openDocument);

			
			MainDocumentPart mainDocumentPart = openDocument.MainDocumentPart;

			// Normalize messy $ fields.
			var normalizer = new DollarFieldNormalizer();
			// The steps below run before extraction so the snippet text already carries the
			// rewritten ids and only the styles that remain.
			normalizer.NormalizeDollarFields(mainDocumentPart);

			WordTemplateMerger.PreparePartForPhraseInsertion(mainDocumentPart);
			mainDocumentPart.RemoveGoBackBookmarks();
			// The counters are passed by ref and never reset, so ids keep rising across every
			// phrase file this engine loads.
			mainDocumentPart.RenumberBookmarks(ref nextBookmarkId);
			mainDocumentPart.ChangeImageIds();
			mainDocumentPart.ChangeNumberingIds(ref nextNumberingId);
			// Removing unused styles first keeps GetStyles from listing styles the phrase never
			// uses.
			mainDocumentPart.RemoveUnusedStyles();

			if (StyleBehaviour == StyleBehaviourType.ChangeStyleIds)
				mainDocumentPart.ChangeStyleIds(ref nextStyleId);


			return ReadPhraseDefinitionFromDocument(phraseName, mainDocumentPart);
		}
		/// <summary>
		/// Start values for the shared id counters; the first phrase file's renumbered ids begin at
		/// these numbers.
		/// </summary>
		private int nextBookmarkId = 100000;
		private int nextNumberingId = 100000;
		private int nextStyleId = 10000;

		private PhraseDefinition ReadPhraseDefinitionFromDocument(string phraseName, MainDocumentPart mainDocumentPart)
		{
			// Only body-level paragraphs count; elements after the last paragraph, such as a table
			// or section properties, fall outside the end marker.
			IEnumerable<Paragraph> paragraphsBefore = mainDocumentPart.Document.Body.ChildElements.OfType<Paragraph>();
			if (!paragraphsBefore.Any())
			{
				// A body with no paragraphs yields an empty snippet and no first paragraph.
				return new PhraseDefinition(phraseName, String.Empty, new PhraseDependencies(), null, null);
			}

			InsertMarkersForRegex(mainDocumentPart, paragraphsBefore, out Paragraph firstParagraphBefore, out ParagraphProperties firstParagraphPropertiesBefore);
			string xmlSnippet = ExtractPhraseXml(mainDocumentPart);
			// The raw snippet is passed in because image use is detected by searching its text.
			var dependencies = GetPhraseDependencies(mainDocumentPart, xmlSnippet, phraseName);

			return new PhraseDefinition(phraseName, xmlSnippet, dependencies, firstParagraphBefore, firstParagraphPropertiesBefore);
		}

		private static void InsertMarkersForRegex(MainDocumentPart mainDocumentPart, IEnumerable<Paragraph> paragraphs,
			out Paragraph firstParagraph, out ParagraphProperties firstParagraphProperties)
		{
			OpenXmlElement firstElement = mainDocumentPart.Document.Body.ChildElements.FirstOrDefault();
			firstParagraph = null;
			firstParagraphProperties = null;
			if (firstElement is Paragraph)
			{
				firstParagraph = (Paragraph)firstElement;
				firstParagraphProperties = ((Paragraph)firstElement).GetFirstChild<ParagraphProperties>();
				// Finds the first child after any paragraph properties, so the start marker lands
				// before the visible content rather than before the properties.
				OpenXmlElement skippedParagraphProperties = firstElement.ChildElements.SkipWhile(e => e.GetType() == typeof(ParagraphProperties)).FirstOrDefault();
				if (skippedParagraphProperties == null)
				{
					// The paragraph holds only properties, so the marker run goes at its end.
					firstElement.Append(new Run(new Text(marker)));
				}
				else if (skippedParagraphProperties is Run)
				{
					//
					// This handles the case where the first paragraph of a phrase begins with 
					// a paragraph that has just some run properties, and no actual text.
					//
					var run = (Run)skippedParagraphProperties;
					// Removing language and East Asian or complex-script-only font settings can
					// leave the run with no properties, which lets the marker go straight into its
					// text.
					CleanFirstRunProperties(run);
					if (!InsertMarkerIntoRun(run))
					{
						// The run still has formatting, so the marker gets its own unformatted run
						// in front of it.
						skippedParagraphProperties.InsertBeforeSelf(new Run(new Text(marker)));
					}
				}
				else
				{
					skippedParagraphProperties.InsertBeforeSelf(new Run(new Text(marker)));
				}
			}
			else
			{
				// The body starts with something other than a paragraph, for example a table, so
				// the start marker gets a new paragraph placed before it.
				firstElement.InsertBeforeSelf(new Paragraph(new Run(new Text(marker))));
			}

			// Put our end marker at the end of the last paragraph.
			var lastElement = paragraphs.Last().ChildElements.LastOrDefault();
			// The end marker goes after the last child of the last body paragraph, whatever kind
			// that child is.
			if (lastElement == null)
			{
				//
				// empty paragraph ?!
				//
				paragraphs.Last().AppendChild(new Run(new Text(marker)));
			}
			else if (lastElement is Run)
			{
				var lastRun = (Run)lastElement;
				var lastRunsLastElement = lastRun.ChildElements.LastOrDefault();
				if (lastRunsLastElement == null)
				{
					lastRun.AppendChild(new Text(marker));
				}
				else if (lastRunsLastElement is Text)
				{
					var lastRunsLastText = (Text)lastRunsLastElement;
					// For a last text "World" the result is "World" followed by the marker,
					// keeping the marker in the same run formatting.
					lastRunsLastText.Text = lastRunsLastText.Text + marker;
				}
				else
				{
					lastRun.AppendChild(new Text(marker));
				}
			}
			else
			{
				// The last child is not a run, for example properties or a bookmark end, so a
				// separate marker run follows it.
				lastElement.InsertAfterSelf(new Run(new Text(marker)));
			}
			// Saving writes the changed element tree back to the part, which ExtractPhraseXml then
			// reads as text.
			mainDocumentPart.Document.Save();
		}

		private static void CleanFirstRunProperties(Run run)
		{
			var runProperties = run.GetFirstChild<RunProperties>();
			if (runProperties == null)
			{
				return;
			}

			List<OpenXmlElement> toBeRemoved = new List<OpenXmlElement>();
			// Remove the properties of a run with no text in it if it alters one of the following features:
			// - RunFonts: only East Asian or complex script fonts without an ASCII or high ANSI font.
			foreach (var runFont in runProperties.Elements<RunFonts>())
			{
				bool hasAscii = !string.IsNullOrEmpty(runFont.Ascii?.Value);
				bool hasAnsi = !string.IsNullOrEmpty(runFont.HighAnsi?.Value);
				bool hasEastAsian = !string.IsNullOrEmpty(runFont.EastAsia?.Value);
				bool hasComplex = !string.IsNullOrEmpty(runFont.ComplexScript?.Value);

				// A font element is removed only when it sets East Asian or complex-script fonts
				// and neither an ASCII nor a high ANSI font; one that also names an ASCII font
				// stays.
				if ((hasEastAsian || hasComplex) && !hasAscii && !hasAnsi)
					toBeRemoved.Add(runFont);
			}
			// - Languages: We don't want to force the markers to become e.g. Arabic text.
			runProperties.Elements<Languages>().ToList().ForEach(l => toBeRemoved.Add(l));
			toBeRemoved.ForEach(e => e.Remove());
			// Properties left with no children are dropped so InsertMarkerIntoRun sees a run
			// without formatting.
			if (!runProperties.ChildElements.Any())
				runProperties.Remove();
		}

		/// <summary>
		/// Returns true only when the run has no run properties and the marker was put at the start
		/// of its content; otherwise the caller adds a separate run.
		/// </summary>
		private static bool InsertMarkerIntoRun(Run run)
		{
			var runProperties = run.GetFirstChild<RunProperties>();
			if (runProperties == null)
			{
				var firstRunText = run.ChildElements.FirstOrDefault();
				if (firstRunText == null)
				{
					run.Append(new Text(marker));
				}
				else if (firstRunText is Text)
				{
					var text = (Text)firstRunText;
					text.Text = marker + text.Text;
				}
				else
				{
					firstRunText.InsertBeforeSelf(new Text(marker));
				}

				return true;
			}
			return false;
		}

		private static string ExtractPhraseXml(MainDocumentPart mainDocumentPart)
		{
			string wholeFile = mainDocumentPart.GetContentText();
			Match match = phraseRegex.Match(wholeFile);

			if (match.Success)
			{
				// The match runs greedily from the first marker to the last, so
				// "XX_XXHello</w:t>…<w:t>WorldXX_XX" yields "Hello</w:t>…<w:t>World" with the
				// markers themselves excluded.
				return match.Groups[1].Value;
			}
			else
			{
				throw new ApplicationException("Unable to find markers for extracting phrase-xml.");
			}
		}


		/// <summary>
		/// Keeps the first style or numbering seen for a key; a later phrase with the same key does
		/// not replace it.
		/// </summary>
		protected override void AddPhraseDependencies(OpenXmlPart documentPart, PhraseDependencies dependencies)
		{
			base.AddPhraseDependencies(documentPart, dependencies);
			
			foreach (var style in dependencies.Styles)
			{
				if (!stylesToCopy.ContainsKey(style.Key))
					stylesToCopy[style.Key] = style.Value;
			}

			foreach (var numbering in dependencies.Numberings)
			{
				if (!numberingsToCopy.ContainsKey(numbering.Key))
					numberingsToCopy[numbering.Key] = numbering.Value;
			}
		}

		private static string marker = "XX_XX";
		private static Regex phraseRegex = new Regex("XX_XX(.*)XX_XX");

		private PhraseDependencies GetPhraseDependencies(MainDocumentPart mainDocumentPart, string xmlSnippet, string phraseName)
		{
			var dependencies = new PhraseDependencies();

			// add all images that are included in this phrase definition
			var imageParts = mainDocumentPart.GetImageParts();
			foreach (var imagePart in imageParts)
			{
				string imagePartId = imagePart.Key;
				// An image counts as used only if the snippet text contains its exact r:embed
				// attribute with that relationship id.
				if (xmlSnippet.Contains(string.Format("r:embed=\"{0}\"", imagePartId)))
					dependencies.AddImage(imagePartId, imagePart.Value);
			}

			// add the styles that are used in this phrase definition
			var styles = GetStyles(mainDocumentPart);
			// Every style left in the phrase document is added, not only those named in the
			// snippet.
			foreach (var style in styles)
			{
				dependencies.AddStyle(style.Key, style.Value);
			}

			// add the numbering that is used in this phrase definition
			Numbering numbering = mainDocumentPart.NumberingDefinitionsPart?.Numbering;

			if (numbering != null)
			{
				// The whole numbering part is stored under a key built from the phrase name, so
				// each phrase contributes one numbering entry.
				var id = "numberingId" + OpenXMLExtensions.CleanStringForRelId(phraseName);
				dependencies.AddNumbering(id, numbering);
			}
			return dependencies;
		}

		private Dictionary<string, Style> GetStyles(MainDocumentPart mainDocumentPart)
		{
			var styles = new Dictionary<string, Style>();
			if (mainDocumentPart.StyleDefinitionsPart != null && mainDocumentPart.StyleDefinitionsPart.Styles != null)
			{
				foreach (var style in mainDocumentPart.StyleDefinitionsPart.Styles.OfType<Style>())
				{
					// A repeated style id keeps the last style with that id.
					styles[style.StyleId.Value] = style;
				}
			}
			return styles;
		}

		private void AddStyles(MainDocumentPart targetDocument, Dictionary<string, Style> stylesToCopy)
		{
			if (stylesToCopy == null || !stylesToCopy.Any())
				return;

			// Gets the first StyleDefinitionsPart part, if it exists.
			var styleDefinition = targetDocument.StyleDefinitionsPart;
			if (styleDefinition == null)
			{
				// A target without a style part gets a new empty Styles root before styles are
				// appended.
				styleDefinition = targetDocument.AddNewPart<StyleDefinitionsPart>();
				var root = new Styles();
				root.Save(styleDefinition);
			}

			foreach (var style in stylesToCopy.Values)
			{
				// A style is skipped only if the target already has one with the same id and the
				// same type; the copy is a clone so the phrase document is left as it was.
				if (!StyleExists(style, styleDefinition))
				{
					var clonedStyle = (Style)style.Clone();
					styleDefinition.Styles.Append(clonedStyle);
				}
			}

		}

		private bool StyleExists(Style style, StyleDefinitionsPart part)
		{
			return part.Styles.Elements<Style>()
			   .Any(s => s.StyleId.Value == style.StyleId.Value && s.Type.Value == style.Type.Value);
		}

		private void AddNumberings(MainDocumentPart targetDocument, Dictionary<string, Numbering> numberingsToCopy)
		{
			if (numberingsToCopy == null || !numberingsToCopy.Any())
				return;

			foreach (var numberingKvp in numberingsToCopy)
			{
				var id = numberingKvp.Key;
				var numbering = numberingKvp.Value;

				// Each collected numbering is added under the key that GetPhraseDependencies gave
				// it.
				targetDocument.AddNumberingFormats(numbering, id);
			}
		}
	}
}
