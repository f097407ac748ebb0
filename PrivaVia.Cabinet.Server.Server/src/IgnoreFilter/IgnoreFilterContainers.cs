/*
 * Holds one parsed ignore filter as lower-cased hash sets and answers whether a dossier, a
 * document, or the requisitions and endorsements attached items should be skipped. It is built
 * from an IgnoreFilterDefinition, and IgnoreFilterParser caches one per filter key. Every lookup
 * lower-cases its input as well, so matching ignores case. ToDTO hands the sets back out, with
 * attached items replaced by their localized names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.IgnoreFilter.IgnoreFilterParsing;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.IgnoreFilter
{
    public class IgnoreFilterContainers
    {
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        public HashSet<string> DossierTitles { get; set; }
        public HashSet<string> FileNames { get; set; }
        public HashSet<string> FileExtensions { get; set; }
        public HashSet<string> AttachedItems { get; set; }

        public IgnoreFilterContainers(IgnoreFilterDefinition def)
        {
            DossierTitles = new HashSet<string>();
            FileNames = new HashSet<string>();
            FileExtensions = new HashSet<string>();
            AttachedItems = new HashSet<string>();

            // Lower-casing merges entries that differ only in case into one set member.
            foreach(DossierTitleDefinition dossierTitle in def.DossierTitles) DossierTitles.Add(dossierTitle.Title.ToLower());
            foreach (FileNameDefinition fileName in def.FileNames) FileNames.Add(fileName.Name.ToLower());
            foreach (FileExtensionDefinition fileExtension in def.FileExtensions) FileExtensions.Add(fileExtension.Extension.ToLower());
            foreach (AttachedItemDefinition item in def.AttachedItems) AttachedItems.Add(item.Item.ToLower());
        }

        private List<string> TranslateAttachedItems()
        {
            var attachedItems = new List<string>();
            foreach(var item in AttachedItems)
            {
                // Each attached item gets the suffix #PublicDisclosure before it is localized, so
                // requisitions is looked up as requisitions#PublicDisclosure.
                attachedItems.Add(_(item+"#PublicDisclosure"));
            }

            return attachedItems;
        }
        public bool IsDossierIgnored(string title)
        {
            return DossierTitles.Contains(title.ToLower());
        }

        public bool IsDocumentIgnored(Document document)
        {
            // An approval process document is ignored on the approvalprocessdocument attached item
            // alone, before any name or extension test.
            if(document.F2DocumentType == F2DocumentType.ApprovalProcessDocument && AttachedItems.Contains("approvalprocessdocument"))
            {
                return true;
            }

            var extension = document.FileExtension.ToLower();
            // File names are matched as title plus extension. A document titled Report with
            // extension .TXT is tested as report.txt against FileNames and as .txt against
            // FileExtensions, so set entries must use the same form that FileExtension has.
            return FileExtensions.Contains(extension) || FileNames.Contains(document.Title.ToLower() + extension);
        }

        public bool AreRequisitionsIgnored()
        {
            return AttachedItems.Contains("requisitions");
        }
        public bool AreEndorsementsIgnored()
        {
            return AttachedItems.Contains("endorsements");
        }
        public IgnoreFilterDTO ToDTO()
        {
            return new IgnoreFilterDTO()
            {
                DossierTitles = DossierTitles.ToList(),
                FileNames = FileNames.ToList(),
                FileExtensions = FileExtensions.ToList(),
                AttachedItems = TranslateAttachedItems()
            };
        }
    }
}
