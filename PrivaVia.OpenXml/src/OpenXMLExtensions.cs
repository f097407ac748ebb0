using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PrivaVia.OpenXml
{
    /// <summary>
    /// Extension helpers for merging word-processing documents. The methods that renumber ids take
    /// a ref counter, so one counter shared across several source documents keeps the ids from
    /// clashing with each other and with the target.
    /// </summary>
    public static class OpenXMLExtensions
    {

        #region DocumentFormat.OpenXml


        /// <summary>
        /// Yields the main part first, then every header and footer, then the footnotes, endnotes
        /// and comments parts where they exist. These are the parts that can hold body-like
        /// content, so callers that tidy or search content should walk all of them.
        /// </summary>
        public static IEnumerable<OpenXmlPart> GetDocumentParts(this WordprocessingDocument document)
        {
            var mainPart = document.MainDocumentPart;
            yield return mainPart;
            foreach (var part in mainPart.HeaderParts)
                yield return part;
            foreach (var part in mainPart.FooterParts)
                yield return part;
            if (mainPart.FootnotesPart != null)
                yield return mainPart.FootnotesPart;
            if (mainPart.EndnotesPart != null)
                yield return mainPart.EndnotesPart;
            if (mainPart.WordprocessingCommentsPart != null)
                yield return mainPart.WordprocessingCommentsPart;
        }

        /// <summary>
        /// Add an image part of the given type to the specified part.
        /// </summary>
        /// <remarks>I don't know why, but several of the relationship and content types are internal in the Open XML library, 
        /// which means that you can't use the normal mechanism to add an image but instead need to do it like this.</remarks>
        public static ImagePart AddImagePart(this OpenXmlPart part, ImagePartType imageType)
        {
            // Each concrete part type has its own AddImagePart overload, so the base type is
            // matched to the right one. A part of any other type throws rather than returning
            // null.
            switch (part)
            {
                case MainDocumentPart mainDocumentPart:
                    return mainDocumentPart.AddImagePart(imageType);
                case HeaderPart headerPart:
                    return headerPart.AddImagePart(imageType);
                case FooterPart footerPart:
                    return footerPart.AddImagePart(imageType);
                case FootnotesPart footnotesPart:
                    return footnotesPart.AddImagePart(imageType);
                case EndnotesPart endnotesPart:
                    return endnotesPart.AddImagePart(imageType);
                case WordprocessingCommentsPart commentsPart:
                    return commentsPart.AddImagePart(imageType);
                default:
                    throw new ApplicationException($"Unknown part type: {part.GetType()}");
            }
        }

        /// <summary>
        /// This helper method provides a convenient, low-level way to run a search and replace over the contents of any part.
        /// For example, it's useful for replacing placeholders in headers and footers, which Word doesn't provide UI to edit.
        /// You must supply the method with a function to perform the replacements: it will return the updated stream content.
        /// </summary>
        public static void ModifyPart(this OpenXmlPart part, Func<string, string> replacer)
        {
            // Read the current contents as a string
            string newContent = null;
            // Reads the whole part as raw XML text, so the replacer sees markup as well as text.
            // Placeholders split across runs will not match as a single string.
            using (StreamReader sr = new StreamReader(part.GetStream()))
            {
                newContent = sr.ReadToEnd();
            }

            // Perform the replacement
            newContent = replacer.Invoke(newContent);

            // Rewrite it to the stream
            using (StreamWriter sw = new StreamWriter(part.GetStream(FileMode.Create)))
            {
                // The stream was opened with FileMode.Create, which truncates the part first. A
                // shorter result therefore leaves no old bytes behind. Whatever the replacer
                // returns is written as-is and must still be well-formed XML for the part.
                sw.Write(newContent);
            }
        }

        /// <summary>
        /// This helper method returns the content of any OpenXmlPart, which is a notoriously difficult task to accomplish.
        /// </summary>
        public static string GetContentText(this OpenXmlPart part)
        {
            // Read the current contents as a string
            string content = null;
            // Returns the raw XML of the part, not just its visible text.
            using (StreamReader sr = new StreamReader(part.GetStream()))
            {
                content = sr.ReadToEnd();
            }
            return content;
        }

        /// <summary>
        /// Remove the "_GoBack" bookmark pair from a document.
        /// </summary>
        /// <remarks>
        /// It's safer to remove this bookmark from a document coming from the most recent version of Office in case it was used by that version.
        /// </remarks>
        public static void RemoveGoBackBookmarks(this OpenXmlPart documentPart)
        {
            // Only pairs whose end is found are removed. A start with no matching end is left in
            // place.
            foreach (var bookmarkStart in documentPart.RootElement.Descendants<BookmarkStart>().Where(b => b.Name == "_GoBack").ToList())
            {
                // Start and end are matched by Id value anywhere in the part, because the end may
                // sit in a different paragraph from the start.
                var bookmarkEnd = documentPart.RootElement.Descendants<BookmarkEnd>().FirstOrDefault(b => b.Id.Value == bookmarkStart.Id.Value);
                if (bookmarkEnd != null)
                {
                    bookmarkStart.Remove();
                    bookmarkEnd.Remove();
                }
            }
        }

        /// <summary>
        /// Leading or trailing spaces in w:t are dropped by consumers unless xml:space="preserve"
        /// is set. This marks only the elements that need it.
        /// </summary>
        public static void PreserveSpaceInTextElements(this OpenXmlPart documentPart)
        {
            // Reload makes the DOM match the stream. This matters after ModifyPart has rewritten
            // the part through text, otherwise the edits below would be made on a stale tree.
            documentPart.RootElement.Reload();
            foreach (var textElement in documentPart.RootElement.Descendants<TextType>())
            {
                string text = textElement.Text;
                // A text of "  a" or "a " gets Preserve. A text of "a b" is left alone, because
                // inner spaces are kept anyway.
                if (text.StartsWith(" ") || text.EndsWith(" "))
                    textElement.Space = SpaceProcessingModeValues.Preserve;
            }
        }

        public static Dictionary<string, ImagePart> GetImageParts(this MainDocumentPart mainDocumentPart)
        {
            // Keys are relationship ids, compared ignoring case, so "rId5" and "RID5" map to the
            // same entry.
            var imagePartsById = new Dictionary<string, ImagePart>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var imagePart in mainDocumentPart.ImageParts)
            {
                string partId = mainDocumentPart.GetIdOfPart(imagePart);
                imagePartsById[partId] = imagePart;
            }

            return imagePartsById;
        }

        /// <summary>
        /// Change the ids of all the image parts to random Guids (with an imageId_ prefix) to ensure that they don't clash with
        /// the images in the main (target) document. Record the mapping in oldIdToNewIdMap so that we can then change the referencing 
        /// elements in the input document.
        /// </summary>
        public static void ChangeImageIds(this MainDocumentPart mainDocumentPart)
        {
            // All image parts are renamed first and the mapping is recorded. Only then are
            // references rewritten, so every blip is looked up by its old id.
            var oldIdToNewIdMap = new Dictionary<string, string>();
            // ToList takes a snapshot, so the part collection is not enumerated while
            // ChangeIdOfPart alters relationships.
            foreach (var imagePart in mainDocumentPart.ImageParts.ToList())
            {
                var oldRelationshipId = mainDocumentPart.GetIdOfPart(imagePart);
                // Produces an id like "imageId_3f2b…", which will not match an id already in the
                // target document.
                var newRelationshipId = "imageId_" + Guid.NewGuid().ToString();
                oldIdToNewIdMap[oldRelationshipId] = newRelationshipId;
                if (oldRelationshipId != newRelationshipId)
                    mainDocumentPart.ChangeIdOfPart(imagePart, newRelationshipId);
            }
            // Only blips inside the main document body are updated. Headers, footers and other
            // parts are not touched here.
            foreach (var blip in mainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Drawing.Blip>())
            {
                // Blips whose Embed is missing, empty or not in the map keep their value
                // unchanged.
                if (blip.Embed != null && !string.IsNullOrEmpty(blip.Embed.Value) && oldIdToNewIdMap.ContainsKey(blip.Embed.Value))
                {
                    blip.Embed.Value = oldIdToNewIdMap[blip.Embed.Value];
                }
            }
        }

        /// <summary>
        /// If we blindly generate ids (e.g. random Guids with an "images_" prefix), the id may contain a % character which is disallowed
        /// by FlatOpcXmlTargetPart (see FlatOpcXmlPartFromUrlCallback). This method fixes this and is intended to be applied to image ids after 
        /// they have been generated.
        /// </summary>
        public static string CleanStringForRelId(string id)
        {
            // Every '%' becomes '_', so "a%b" turns into "a_b". All other characters are left as
            // they are.
            return id.Replace('%', '_');
        }


        /// <summary>
        /// Look through all of the existing bookmark ids and assign new ones that are guaranteed to be not already in use
        /// by the target document. We need to do this for every source document because we do not know whether they came
        /// from the same original document (in which case they would already have unique ids amongst themselves).
        /// </summary>
        public static void RenumberBookmarks(this MainDocumentPart mainDocumentPart, ref int nextBookmarkId)
        {
            var body = mainDocumentPart.Document.Body;
            var bookmarkIdsFixingDictionary = new List<Tuple<BookmarkStart, BookmarkEnd>>();
            // All start/end pairs are collected before any id changes. If renaming happened during
            // the search, a new id could equal a later bookmark's old id and the wrong end would
            // be matched.
            foreach (var bookmark in body.Descendants<BookmarkStart>().Where(b => b.Id != null && b.Id.Value != null))
            {
                // An end is matched by id anywhere in the body. Starts with no end are left with
                // their old id.
                var end = body.Descendants<BookmarkEnd>().FirstOrDefault(b => (string)b.Id == bookmark.Id.Value);
                if (end != null)
                    bookmarkIdsFixingDictionary.Add(Tuple.Create(bookmark, end));
            }
            foreach (var tuple in bookmarkIdsFixingDictionary)
            {
                // With nextBookmarkId = 10 and two pairs, the pairs get "10" and "11", and the
                // counter leaves at 12 for the next document.
                var newBookmarkId = nextBookmarkId++.ToString();
                tuple.Item1.Id = tuple.Item2.Id = newBookmarkId;
            }
        }

        /// <summary>
        /// Renames every non-default style and rewrites all references to it in the styles part,
        /// the body and the numbering. Returns the styles element, or null when the document has no
        /// styles part.
        /// </summary>
        public static Styles ChangeStyleIds(this MainDocumentPart mainDocumentPart, ref int nextStyleId)
        {
            var styles = mainDocumentPart.StyleDefinitionsPart?.Styles;
            if (styles != null)
            {
                var styleIdsFixingDictionary = new Dictionary<string, string>();
                foreach (var style in styles.OfType<Style>())
                {
                    // Default styles keep their ids, because they apply without being referenced
                    // and are expected to line up with the target's defaults.
                    if (style.Default != null && style.Default.Value)
                        continue;
                    var oldStyleId = (string)style.StyleId;
                    var newId = nextStyleId++;
                    // With oldStyleId "Heading1" and nextStyleId = 5, the new id is "Heading1_5"
                    // and the counter moves to 6.
                    var newStyleId = $"{oldStyleId}_{newId}";
                    styleIdsFixingDictionary[oldStyleId] = newStyleId;
                    style.StyleId = newStyleId;
                    // The display name is changed as well, to something like "heading 1 (5)". This
                    // keeps names unique next to the target's own style of the same name.
                    if (style.StyleName != null && !string.IsNullOrEmpty(style.StyleName.Val))
                        style.StyleName.Val += $" ({newId})";
                    if (style.PrimaryStyle != null)
                    {
                        // This element could instruct the application to display the style differently after editing.
                        // Because we don't know the intent of the original document, it's safest to simply not use this element.
                        // Otherwise, styles like Heading 3 could get converted to Heading 4 for example after loading the document
                        // in Word.
                        style.PrimaryStyle = null;
                    }
                }

                // References between styles have to be rewritten too. Otherwise BasedOn, Next and
                // Link would point at ids that no longer exist after the rename.
                UseNewStyleIdsInStyleDefinitions(styles, styleIdsFixingDictionary);
                UseNewStyleIds(mainDocumentPart, styleIdsFixingDictionary);
            }
            return styles;
        }

        /// <summary>
        /// There are multiple places where we reference styles by id within the Styles definitions part:
        /// - BasedOn can be used for inheritance
        /// - NextParagraphStyle is used when the user hits return
        /// - LinkedStyle identifies the paragraph style a character style is linked to
        /// </summary>
        private static void UseNewStyleIdsInStyleDefinitions(Styles styles, Dictionary<string, string> styleIds)
        {
            // Ids not in the map are left unchanged. This covers default styles and references to
            // styles this document doesn't define.
            foreach (var style in styles.OfType<Style>())
            {
                if (style.BasedOn != null && !string.IsNullOrEmpty(style.BasedOn.Val))
                {
                    if (styleIds.ContainsKey(style.BasedOn.Val))
                    {
                        style.BasedOn.Val = styleIds[style.BasedOn.Val];
                    }
                }
                if (style.NextParagraphStyle != null && !string.IsNullOrEmpty(style.NextParagraphStyle.Val))
                {
                    if (styleIds.ContainsKey(style.NextParagraphStyle.Val))
                    {
                        style.NextParagraphStyle.Val = styleIds[style.NextParagraphStyle.Val];
                    }
                }
                if (style.LinkedStyle != null && !string.IsNullOrEmpty(style.LinkedStyle.Val))
                {
                    if (styleIds.ContainsKey(style.LinkedStyle.Val))
                    {
                        style.LinkedStyle.Val = styleIds[style.LinkedStyle.Val];
                    }
                }
            }
        }

        /// <summary>
        /// Rewrite the document part to use the new style ids
        /// </summary>
        private static void UseNewStyleIds(MainDocumentPart mainDocumentPart, Dictionary<string, string> styleIds)
        {
            // Each of these elements holds a style id in Val. The same rewrite applies to all of
            // them.
            ChangeStyleVal<RunStyle>(mainDocumentPart, styleIds);
            ChangeStyleVal<ParagraphStyleIdInLevel>(mainDocumentPart, styleIds);
            ChangeStyleVal<TableStyle>(mainDocumentPart, styleIds);

            // ParagraphStyleId is handled separately from the generic helper, but the rule is the
            // same: only mapped, non-empty values change.
            foreach (var element in mainDocumentPart.Document.Descendants<ParagraphStyleId>())
            {
                if (!string.IsNullOrEmpty(element.Val))
                {
                    if (styleIds.ContainsKey(element.Val))
                    {
                        element.Val = styleIds[element.Val];
                    }
                }
            }

            // The numbering definitions may reference styles
            foreach (var element in GetStyleReferencesFromNumbering(mainDocumentPart))
            {
                // Numbering levels can link to styles through StyleLink and NumberingStyleLink.
                // Those ids must follow the rename, or the lists lose their style.
                if (!string.IsNullOrEmpty(element.Val))
                {
                    if (styleIds.ContainsKey(element.Val))
                    {
                        element.Val = styleIds[element.Val];
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites Val on every T inside the main document only. Ids that are empty or unmapped
        /// are left as they are.
        /// </summary>
        private static void ChangeStyleVal<T>(MainDocumentPart mainDocumentPart, Dictionary<string, string> styleIds) where T : DocumentFormat.OpenXml.Wordprocessing.String253Type
        {
            foreach (var element in mainDocumentPart.Document.Descendants<T>())
            {
                if (!string.IsNullOrEmpty(element.Val))
                {
                    if (styleIds.ContainsKey(element.Val))
                    {
                        element.Val = styleIds[element.Val];
                    }
                }
            }
        }

        /// <summary>
        /// Keeps every style reachable from a reference in the body or the numbering, following
        /// BasedOn, Next and Link chains. Default styles are always kept. Everything else is
        /// removed.
        /// </summary>
        public static void RemoveUnusedStyles(this MainDocumentPart mainDocumentPart)
        {
            // Get a dictionary of the styles
            var stylesById = GetStyles(mainDocumentPart);
            
            // Stop now if there are no styles
            if (!stylesById.Any()) return;

            // Get the set of directly referenced style ids (from anywhere in the main document part except the style definitions)
            var worklist = GetStylesReferencedInBody(mainDocumentPart);

            // Include styles referenced from the numbering definitions (even if they're not used anywhere)
            worklist.UnionWith(GetStylesReferencedFromNumbering(mainDocumentPart));

            // Add inherited styles to the work list
            var explorationQueue = new Queue<string>(worklist);
            var activeStyles = new HashSet<string>(); // Tracks styles that (in)directly use a style (and which also haven't had the reference check done yet)
            // This is a breadth-first walk. For example, if a paragraph uses A, A is based on B,
            // and B's Next is C, then A, B and C all stay.
            while (explorationQueue.Count > 0)
            {
                var nextStyleId = explorationQueue.Dequeue();
                activeStyles.Add(nextStyleId);
                // Ids referenced but not defined are still marked active. They just have no chain
                // to follow.
                if (stylesById.TryGetValue(nextStyleId, out var style))
                {
                    AddToWorkList(style.BasedOn?.Val?.Value, explorationQueue, activeStyles);
                    AddToWorkList(style.NextParagraphStyle?.Val?.Value, explorationQueue, activeStyles);
                    AddToWorkList(style.LinkedStyle?.Val?.Value, explorationQueue, activeStyles);
                }
            }

            // Styles that aren't actively being used get removed
            var stylesToRemove = stylesById.Where(kv => kv.Value.Default == null || !kv.Value.Default.Value).Where(kv => !activeStyles.Contains(kv.Key)).Select(kv => kv.Value).ToList();
            stylesToRemove.ForEach(s => s.Remove());
        }

        /// <summary>
        /// The check against activeStyles stops a cycle such as A based on B, B linked to A, from
        /// looping forever. The same id may still be queued twice before it is dequeued, which is
        /// harmless because adding it to the set again changes nothing.
        /// </summary>
        private static void AddToWorkList(string styleId, Queue<string> worklist, HashSet<string> activeStyles)
        {
            if (!string.IsNullOrEmpty(styleId) && !activeStyles.Contains(styleId)) worklist.Enqueue(styleId);
        }

        private static HashSet<string> GetStylesReferencedInBody(MainDocumentPart mainDocumentPart)
        {
            var styleReferences = new HashSet<string>();
            var document = mainDocumentPart.Document;
            // Only the main document is scanned. Styles used only in headers, footers, footnotes
            // or comments are not counted as references here.
            foreach (var styleId in document.Descendants<RunStyle>().Select(s => s.Val.Value))
                styleReferences.Add(styleId);
            foreach (var styleId in document.Descendants<ParagraphStyleIdInLevel>().Select(s => s.Val.Value))
                styleReferences.Add(styleId);
            foreach (var styleId in document.Descendants<TableStyle>().Select(s => s.Val.Value))
                styleReferences.Add(styleId);
            foreach (var styleId in document.Descendants<ParagraphStyleId>().Select(s => s.Val.Value))
                styleReferences.Add(styleId);
            return styleReferences;
        }

        private static HashSet<string> GetStylesReferencedFromNumbering(MainDocumentPart mainDocumentPart)
        {
            // Returns the style ids that numbering levels link to. When there is no numbering
            // part, this is empty.
            return GetStyleReferencesFromNumbering(mainDocumentPart).Select(s => s.Val.Value).ToHashSet();
        }

        private static IEnumerable<String253Type> GetStyleReferencesFromNumbering(MainDocumentPart mainDocumentPart)
        {
            var numbering = mainDocumentPart?.NumberingDefinitionsPart?.Numbering;
            if (numbering == null) return Enumerable.Empty<String253Type>();
            else return numbering.Descendants<NumberingStyleLink>().Cast<String253Type>().Union(numbering.Descendants<StyleLink>());
        }

        private static Dictionary<string, Style> GetStyles(MainDocumentPart mainDocumentPart)
        {
            var stylesById = new Dictionary<string, Style>();
            if (mainDocumentPart.StyleDefinitionsPart != null && mainDocumentPart.StyleDefinitionsPart.Styles != null)
            {
                foreach (var style in mainDocumentPart.StyleDefinitionsPart.Styles.OfType<Style>())
                {
                    // Later styles with a duplicate id overwrite earlier ones, so only the last
                    // one is looked up.
                    stylesById[style.StyleId.Value] = style;
                }
            }
            return stylesById;
        }

        /// <summary>
        /// Rename all of the numbering ids that would clash with an existing id in the document part. We do this for every
        /// source document because they might not come from the same document as the target document (in which case they would
        /// already have unique ids).
        /// Return the numbering element from the input document with the new ids applied.
        /// </summary>
        public static Numbering ChangeNumberingIds(this MainDocumentPart mainDocumentPart, ref int nextNumberingId)
        {
            // Returns null when there is no numbering. AddNumberingFormats treats null as nothing
            // to merge.
            if (mainDocumentPart.NumberingDefinitionsPart == null || mainDocumentPart.NumberingDefinitionsPart.Numbering == null)
                return null;

            var numbering = mainDocumentPart.NumberingDefinitionsPart.Numbering;

            // Abstract numbering is renumbered first, and the instances after. Both draw from the
            // same counter, so w:abstractNumId and w:numId values come out distinct.
            RenumberAbstractNums(numbering, ref nextNumberingId);
            RenumberNumberingInstances(mainDocumentPart, numbering, ref nextNumberingId);

            return numbering;
        }

        private static void RenumberAbstractNums(Numbering numbering, ref int nextNumberingId)
        {
            var abstractNumsWithReferences = new List<Tuple<AbstractNum, List<NumberingInstance>>>();
            var numberingInstances = numbering.OfType<NumberingInstance>();
            // References are gathered for every abstractNum before any id changes, for the same
            // reason as with bookmarks: a new id must not be mistaken for an old one.
            foreach (var abstractNum in numbering.OfType<AbstractNum>())
            {
                var oldAbstractNumberId = (int)abstractNum.AbstractNumberId;
                var numberingInstancesReferencingThis = numberingInstances.Where(n => (int)n.AbstractNumId.Val == oldAbstractNumberId).ToList();
                abstractNumsWithReferences.Add(Tuple.Create(abstractNum, numberingInstancesReferencingThis));
            }
            foreach (var tuple in abstractNumsWithReferences)
            {
                // With nextNumberingId = 1, two abstractNums and three instances, the abstractNums
                // get 1 and 2 and the instances get 3, 4 and 5. The counter ends at 6.
                var newNumberingId = nextNumberingId++;
                tuple.Item1.AbstractNumberId = newNumberingId;
                // A new AbstractNumId element replaces the old reference in each instance that
                // pointed at this definition.
                tuple.Item2.ForEach(n => n.AbstractNumId = new AbstractNumId { Val = newNumberingId });
            }
        }

        private static void RenumberNumberingInstances(MainDocumentPart mainDocumentPart, Numbering numbering, ref int nextNumberingId)
        {
            // The map of numbering ids to references
            var numberingInstancesWithReferences = new List<Tuple<NumberingInstance, List<NumberingId>>>();

            // Collect the numbering ids from paragraph styles
            var stylesById = GetStyles(mainDocumentPart);
            // Numbering ids can appear both in paragraph properties and in paragraph style
            // definitions. Both must follow the rename.
            var paragraphNumberingIds = mainDocumentPart.Document.Descendants<NumberingId>();
            var styleNumberingIds = stylesById.Values.SelectMany(s => s.Descendants<NumberingId>());
            // Union removes the same element found twice. ToList snapshots the set, so renaming
            // doesn't alter what the matches below see.
            var allNumberingIds = paragraphNumberingIds.Union(styleNumberingIds).ToList();

            // Collect references for each numbering instance id
            foreach (var instance in numbering.OfType<NumberingInstance>())
            {
                var oldNumberingId = (int)instance.NumberID;
                var instancesWithReferences = allNumberingIds.Where(n => (int)n.Val == oldNumberingId).ToList();
                numberingInstancesWithReferences.Add(Tuple.Create(instance, instancesWithReferences));
            }

            // Issue new numbering ids and apply them to the instance and the references
            foreach (var tuple in numberingInstancesWithReferences)
            {
                var newNumberingId = nextNumberingId++;
                tuple.Item1.NumberID = newNumberingId;
                tuple.Item2.ForEach(n => n.Val = newNumberingId);
            }
        }

        /// <summary>
        /// Merges cloned numbering definitions into the target. When the target has no numbering
        /// part, one is created under numberingPartId with a full clone. The source numbering is
        /// never moved.
        /// </summary>
        public static void AddNumberingFormats(this MainDocumentPart targetDocumentPart, Numbering numbering, string numberingPartId)
        {
            if (numbering == null) return;
            if (targetDocumentPart.NumberingDefinitionsPart == null)
            {
                var numberingDefinitionsPart = targetDocumentPart.AddNewPart<NumberingDefinitionsPart>(numberingPartId);
                numberingDefinitionsPart.Numbering = (Numbering)numbering.CloneNode(true);
            }
            else
            {
                var targetNumbering = targetDocumentPart.NumberingDefinitionsPart.Numbering;

                // Add any namespace declarations that aren't already present on the target element
                foreach (var kvp in numbering.NamespaceDeclarations)
                {
                    // Only prefix/namespace pairs that are missing are added, so existing
                    // declarations on the target stay as they are.
                    if (!targetNumbering.NamespaceDeclarations.Contains(kvp))
                    {
                        targetNumbering.AddNamespaceDeclaration(kvp.Key, kvp.Value);
                    }
                }

                // For each mc attribute, carry over the attributes from the source document to make sure we don't drop any
                // features that this document uses but that were not previously used in the target document
                targetNumbering.MCAttributes.Ignorable = MergeMCAttributes(numbering.MCAttributes.Ignorable, targetNumbering.MCAttributes.Ignorable);
                // Each mc attribute becomes the union of the source and target token lists.
                targetNumbering.MCAttributes.MustUnderstand = MergeMCAttributes(numbering.MCAttributes.MustUnderstand, targetNumbering.MCAttributes.MustUnderstand);
                targetNumbering.MCAttributes.PreserveAttributes = MergeMCAttributes(numbering.MCAttributes.PreserveAttributes, targetNumbering.MCAttributes.PreserveAttributes);
                targetNumbering.MCAttributes.PreserveElements = MergeMCAttributes(numbering.MCAttributes.PreserveElements, targetNumbering.MCAttributes.PreserveElements);
                targetNumbering.MCAttributes.ProcessContent = MergeMCAttributes(numbering.MCAttributes.ProcessContent, targetNumbering.MCAttributes.ProcessContent);

                // Carry over AbstractNums and NumberingInstances. Depending on what order they appear in the definitions part
                // we might need to ensure that they remain in order. AbstractNums usually come before NumberingInstances but it's
                // not a rule so we need to use the insert logic to move all of the NumberingInstances to the end if necessary.
                var abstractNums = numbering.OfType<AbstractNum>().Select(a => a.CloneNode(true));
                // In the schema, w:abstractNum elements must come before any w:num. New
                // abstractNums therefore go in ahead of the first existing instance.
                var firstNumberingInstance = targetNumbering.OfType<NumberingInstance>().FirstOrDefault();
                if (firstNumberingInstance == null)
                {
                    targetNumbering.Append(abstractNums);
                }
                else
                {
                    foreach (var element in abstractNums)
                        targetNumbering.InsertBefore(element, firstNumberingInstance);
                }

                // Select is lazy, so the source elements are cloned while they are being inserted,
                // and each node is cloned once.
                var numberingInstances = numbering.OfType<NumberingInstance>().Select(n => n.CloneNode(true));
                // w:numIdMacAtCleanup has to stay after every w:num, so new instances are inserted
                // before it when it is present.
                var idMacAtCleanup = targetNumbering.OfType<NumberingIdMacAtCleanup>().FirstOrDefault();
                if (idMacAtCleanup == null)
                {
                    targetNumbering.Append(numberingInstances);
                }
                else
                {
                    foreach (var element in numberingInstances)
                        targetNumbering.InsertBefore(element, idMacAtCleanup);
                }
            }
        }

        /// <summary>
        /// Merges two space-separated token lists, dropping duplicates. For example, "w14 w15" and
        /// "w15 wp14" give w14, w15 and wp14, each once, in no guaranteed order. If either list is
        /// null, the other is returned unchanged.
        /// </summary>
        private static StringValue MergeMCAttributes(StringValue s1, StringValue s2)
        {
            if (s1 == null) return s2;
            if (s2 == null) return s1;
            var tokens = new HashSet<string>(s1.Value.Split(' '));
            tokens.UnionWith(s2.Value.Split(' '));
            return string.Join(" ", tokens);
        }

        /// <summary>
        /// Describes one hyperlink, whether it is a w:hyperlink element or a HYPERLINK field.
        /// ContentRuns are the live runs from the document, not copies.
        /// </summary>
        public class HyperlinkInfo
        {
            public string Target { get; }
            public IEnumerable<Run> ContentRuns { get; }
            /// <summary>
            /// The text is computed again from the runs on every read, so it reflects any later
            /// edits to them.
            /// </summary>
            public string InnerText { get => string.Join("", ContentRuns.Select(r => r.InnerText)); }
            public string Tooltip { get; }
            public string Anchor { get; }

            public HyperlinkInfo(string target, IEnumerable<Run> contentRuns, string tooltip, string anchor)
            {
                Target = target;
                ContentRuns = contentRuns;
                Tooltip = tooltip;
                Anchor = anchor;
            }

            public static HyperlinkInfo ExtractLinkInfo(OpenXmlPart containingPart, Hyperlink link)
            {
                // Single throws unless exactly one relationship has the link's id. A hyperlink
                // with only an anchor and no r:id gets a null target.
                var linkRelationship = link.Id == null ? null : containingPart.HyperlinkRelationships.Where(l => l.Id == link.Id.Value).Single();
                var target = linkRelationship?.Uri.OriginalString;
                var contentRuns = link.ChildElements.OfType<Run>();
                var tooltip = link.Tooltip?.Value;
                var anchor = link.Anchor?.Value;
                return new HyperlinkInfo(target, contentRuns, tooltip, anchor);
            }

            public static HyperlinkInfo ExtractLinkInfo(FieldCode linkField)
            {
                // Matches field code such as HYPERLINK "target" \o "tip" \l "anchor". At most two
                // switches are read, in either order. Switches that are missing leave their group
                // empty.
                var result = new Regex("HYPERLINK \"(?<target>[^\"]*)\"((\\s*\\\\o\\s*\"(?<tooltip>[^\"]*)\")|(\\s*\\\\l\\s*\"(?<anchor>[^\"]*)\")){0,2}").Match(linkField.Text);
                var target = result.Groups["target"].Value;
                var tooltip = result.Groups["tooltip"]?.Value;
                var anchor = result.Groups["anchor"]?.Value;

                var contentRuns = new List<Run>();
                // The run after the field code's run is skipped, normally the separate field char.
                // The display runs are collected from there until the run holding the end field
                // char.
                var startRun = linkField.Parent.NextSibling<Run>();
                // If no end field char follows, the loop collects every remaining sibling run in
                // the paragraph.
                for (var nextRun = startRun.NextSibling<Run>(); nextRun != null && !nextRun.Descendants<FieldChar>().Any(f => f.FieldCharType.Value == FieldCharValues.End); nextRun = nextRun.NextSibling<Run>())
                {
                    contentRuns.Add(nextRun);
                }
                return new HyperlinkInfo(target, contentRuns, tooltip, anchor);
            }
        }

        public static IEnumerable<HyperlinkInfo> FindHyperlinks(this OpenXmlElement element, OpenXmlPart containingPart)
        {
            // Look for modern Hyperlinks
            foreach (var link in element.Descendants<Hyperlink>())
            {
                yield return HyperlinkInfo.ExtractLinkInfo(containingPart, link);
            }
            // Look for legacy style HYPERLINK fields
            foreach (var link in element.Descendants<FieldCode>().Where(fc => fc.Text.TrimStart().StartsWith("HYPERLINK")))
            {
                yield return HyperlinkInfo.ExtractLinkInfo(link);
            }
        }

        /// <summary>
        /// Walks up the ancestors to the root that owns a part. Detached elements and roots other
        /// than Document, Header or Footer yield null, because the parent of a root is null.
        /// </summary>
        public static OpenXmlPart GetDocumentPart(this OpenXmlElement xmlElement)
        {
            if (xmlElement == null) return null;
            if (xmlElement is Document d2) return d2.MainDocumentPart;
            if (xmlElement is Header h1) return h1.HeaderPart;
            if (xmlElement is Footer f1) return f1.FooterPart;
            return xmlElement.Parent.GetDocumentPart();
        }

        #endregion
    }
}
