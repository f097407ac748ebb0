/*
 * Opens Word documents whose relationships may hold malformed URIs and turns their external
 * hyperlinks into HYPERLINK fields. On opening, the SDK's relationship error handler passes each
 * bad target to a rewriter, and OpenAndRewriteHyperlinks supplies UriGenerator, which swaps the
 * target for a unique placeholder and remembers the original.
 * ChangeHyperlinkTypesAndRestoreLinkTargets then maps each external hyperlink relationship in each
 * part to its original target and replaces every matching hyperlink element with an equivalent
 * field. Afterwards it deletes the relationships that nothing refers to any more.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace PrivaVia.OpenXml
{
    public static class WordprocessingDocumentUtility
    {
        public static WordprocessingDocument Open(Stream stream, InvalidUrlRewriter invalidUrlHandler, OpenSettings openSettings = null)
        {
            return WordprocessingDocument.Open(stream, true, ResolveOpenSettings(openSettings, invalidUrlHandler));
        }
        public static WordprocessingDocument Open(string path, InvalidUrlRewriter invalidUrlHandler, OpenSettings openSettings = null)
        {
            return WordprocessingDocument.Open(path, true, ResolveOpenSettings(openSettings, invalidUrlHandler));
        }

        private static OpenSettings ResolveOpenSettings(OpenSettings openSettings, InvalidUrlRewriter invalidUrlHandler)
        {
            // The caller's settings object is modified in place, and any relationship error
            // handler factory it already carries is replaced.
            if (openSettings == null) openSettings = new OpenSettings();

            // The lambda ignores the part URI and relationship id and hands only the bad target to
            // the rewriter.
            openSettings.RelationshipErrorHandlerFactory = RelationshipErrorHandler.CreateRewriterFactory((partUri, id, uri) => invalidUrlHandler(uri).ToString());

            return openSettings;
        }

        class UriGenerator
        {
            public Dictionary<string, string> ReplacedLinks
            {
                get;
            } = new Dictionary<string, string>();
            public Uri GetReplacementUri(string linkTarget)
            {
                var uriTarget = "http://" + Guid.NewGuid().ToString() + "/";

                ReplacedLinks[uriTarget] = linkTarget;

                return new Uri(uriTarget);
            }
        }
        public delegate System.Uri InvalidUrlRewriter(string invalidUriTarget);

        /// <summary>
        /// The same generator instance must serve both opening and restoring, because its
        /// ReplacedLinks is filled by the error handler while Open runs.
        /// </summary>
        public static WordprocessingDocument OpenAndRewriteHyperlinks(this Stream stream, OpenSettings openSettings = null)
        {
            var generator = new UriGenerator();

            var document = Open(stream, generator.GetReplacementUri, openSettings);

            return ChangeHyperlinkTypesAndRestoreLinkTargets(document, generator.ReplacedLinks);
        }

        public static WordprocessingDocument OpenAndRewriteHyperlinks(string path, OpenSettings openSettings = null)
        {
            var generator = new UriGenerator();

            var document = Open(path, generator.GetReplacementUri, openSettings);

            return ChangeHyperlinkTypesAndRestoreLinkTargets(document, generator.ReplacedLinks);
        }

        /// <param name="replacedLinkTargets">The map key is a generated replacement link target; the value is the original destination.</param>
        static WordprocessingDocument ChangeHyperlinkTypesAndRestoreLinkTargets(WordprocessingDocument document, Dictionary<string, string> replacedLinkTargets)
        {
            foreach (var documentPart in document.GetDocumentParts())
            {
                // Get the cid url-to-Id mappings.
                var cidLinkInfos = new Dictionary<string, Tuple<HyperlinkRelationship, string>>();
                // All external links are collected, not only the rewritten ones; a target that was
                // valid on opening keeps its own URI string.
                foreach (var link in documentPart.HyperlinkRelationships
                    .Where(l => l.IsExternal && l.Uri != null))
                {
                    var uri = link.Uri.OriginalString;

                    if (replacedLinkTargets.TryGetValue(uri, out var originalLink))
                    {
                        cidLinkInfos[link.Id] = Tuple.Create(link, originalLink);
                    }
                    else
                    {
                        cidLinkInfos[link.Id] = Tuple.Create(link, uri);
                    }
                }

                // Materialized with ToList because RewriteHyperlink removes each element from the
                // tree during the loop.
                var hyperlinks = documentPart.RootElement.Descendants<DocumentFormat.OpenXml.Wordprocessing.Hyperlink>()
                    .Where(l => l.Id != null)
                    .ToList();

                foreach (var hyperlink in hyperlinks)
                {
                    if (cidLinkInfos.TryGetValue(hyperlink.Id, out var idInfo))
                    {
                        // Get the resolved link for the instrText field value and change the link from external to internal.
                        var r = idInfo.Item2; // The actual uri

                        RewriteHyperlink(hyperlink, r);
                    }
                }

                // Delete Cid relationship references.
                foreach (var linkInfo in cidLinkInfos.Values)
                {
                    var relationship = linkInfo.Item1;

                    // Kept while any remaining element, such as a drawing, still refers to it.
                    if (documentPart.RootElement.Descendants().Any(e => e.GetAttributes().Any(a => a.Value == relationship.Id))) continue;

                    // This runs after the rewrite, so the removed hyperlinks no longer hold the
                    // id, and only relationships still named by some attribute value survive.
                    documentPart.DeleteReferenceRelationship(relationship);
                }

                // Save the main document and header and footer parts.
                if (cidLinkInfos.Any()) documentPart.RootElement.Save();
            }

            return document;
        }

        /// <summary>
        /// Replaces the hyperlink with a complex field made of runs in this order: begin, field
        /// code, separate, the hyperlink's own children as the shown result, end. Each
        /// InsertBeforeSelf lands just before the hyperlink, so successive calls keep that order.
        /// With target T, anchor "sec1" and tooltip "Go", the field code is HYPERLINK "T" \l "sec1"
        /// \o "Go"; an empty or whitespace anchor or tooltip is left out.
        /// </summary>
        private static void RewriteHyperlink(DocumentFormat.OpenXml.Wordprocessing.Hyperlink link, string originalLinkTarget)
        {
            var linkInfo = new StringBuilder("HYPERLINK \"");

            linkInfo.Append(originalLinkTarget).Append('"');

            if (!string.IsNullOrWhiteSpace(link.Anchor))
            {
                linkInfo.Append(" \\l \"").Append(link.Anchor.Value).Append('"');
            }

            if (!string.IsNullOrWhiteSpace(link.Tooltip))
            {
                linkInfo.Append(" \\o \"").Append(link.Tooltip.Value).Append('"');
            }

            link.InsertBeforeSelf(new DocumentFormat.OpenXml.Wordprocessing.Run(
                new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
                {
                    FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Begin
                }));

            // Not sure if multiple text nodes work, join them in the instrText
            link.InsertBeforeSelf(new DocumentFormat.OpenXml.Wordprocessing.Run(
                new DocumentFormat.OpenXml.Wordprocessing.FieldCode()
                {
                    Text = linkInfo.ToString()
                }));

            link.InsertBeforeSelf(new DocumentFormat.OpenXml.Wordprocessing.Run(
                new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
                {
                    FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.Separate
                }));

            // Move children from one element to another and preserve order
            var oldElementChildren = link
                .ChildElements.ToList(); // Copy since it's being updated
            // Each child is removed first because an element still attached to a parent cannot be
            // inserted elsewhere.
            foreach (var child in oldElementChildren)
            {
                child.Remove();
                link.InsertBeforeSelf(child);
            }

            link.InsertBeforeSelf(new DocumentFormat.OpenXml.Wordprocessing.Run(
                new DocumentFormat.OpenXml.Wordprocessing.FieldChar()
                {
                    FieldCharType = DocumentFormat.OpenXml.Wordprocessing.FieldCharValues.End
                }));

            // The emptied hyperlink is removed last, after its children have been moved out.
            link.Remove();
        }
    }
}
