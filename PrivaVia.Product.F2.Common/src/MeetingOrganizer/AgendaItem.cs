/*
 * Models one agenda item as a mapped record with its number, title, description, confidentiality,
 * mode, spokesperson, dossier links, dossier bucket and finalization data. HtmlDescription wraps
 * Description for editors: stored HTML is passed through, and plain or missing text is run through
 * HtmlUtil with an editor style template. The two templates come from ISharedSettingsService,
 * resolved through ObjectContainer on first use. Each instance then caches them in private fields
 * for its lifetime.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("AgendaItem")]
    public class AgendaItem : GenericBase
    {
        /// <summary>
        /// Per-instance caches for the two shared-settings templates; they stay null until the
        /// matching property is first read.
        /// </summary>
        private string _editorStyleTemplate;
        private string _initialDescriptionTemplate;

        /// <summary>
        /// New items start as decisions with their own agenda-item bucket, and Number starts at -1
        /// rather than 0.
        /// </summary>
        public AgendaItem()
        {
            Type = AgendaItemType.Decision;
            MeetingDossiersBucket = new MeetingDossiersBucket { Type = MeetingDossiersBucketType.AgendaItem };
            Number = -1;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so the defaults set there are not
        /// applied here; every value is left to CopyAllUsingIL from copyFrom.
        /// </summary>
        public AgendaItem(AgendaItem copyFrom)
        {
            CopyAllUsingIL(this, copyFrom);
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "Agenda_Id")]
        public long AgendaId { get; set; }

        public int Number { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        [Mapping(Field.Ignored)]
        public string HtmlDescription 
        { 
            get 
            {
                // Three cases: Description null uses the initial template with flag true;
                // Description that is empty or lacks "<html" (any case) is wrapped with flag
                // false; Description containing "<html" is returned unchanged. For example
                // "Budget" goes through HtmlUtil, while "<HTML><body>Budget</body></HTML>" comes
                // back as is.
                if (string.IsNullOrEmpty(Description) || Description.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) == -1)
                    return Description == null ? HtmlUtil.FixHtmlAndAddHtmlPrefix(InitialDescriptionTemplate, true, string.Empty, EditorStyleTemplate) : 
                                                HtmlUtil.FixHtmlAndAddHtmlPrefix(Description, false, string.Empty, EditorStyleTemplate);
                return Description;
            } 
            set 
            { 
                // The setter stores the value into Description without any conversion, so reading
                // it back can differ when the value has no "<html" tag.
                this.Description = value; 
            } 
        }

        public string DescriptionMD5 { get; set; }

        public string Recommendation { get; set; }

        public AgendaItemType Type { get; set; }

        public long DossierNodeId { get; set; }

        /// <summary>
        /// Excluded from the field mapping, so it is not loaded or saved with the item row.
        /// </summary>
        [Mapping(Field.Ignored)]
        public F2Dossier ShadowDossier { get; set; }
        
        public AgendaItemConfidentiality ConfidentialityType { get; set; }

        public AgendaItemMode Mode { get; set; }
        
        [Mapping(ColumnName = "SpokespersonMembership_Id")]
        public long? SpokespersonId { get; set; }
        
        [Mapping(ColumnName = "SpokespersonDocId")]
        public long? SpokespersonDocId { get; set; }

        public long? SpokespersonNodePartyId { get; set; }

        [Mapping(ColumnName = "MeetingDossiersBucket_Id")]
        public long MeetingDossiersBucketId { get; set; }

        /// <summary>
        /// Excluded from the field mapping; only MeetingDossiersBucketId is stored, and the object
        /// must be attached separately.
        /// </summary>
        [Mapping(Field.Ignored)]
        public MeetingDossiersBucket MeetingDossiersBucket { get; set; }

        public int? FinalizedBy { get; set; }
        public DateTime? FinalizedDate { get; set; }
        public DateTime LastModified { get; set; }

        private string EditorStyleTemplate
        {
            get
            {
                // The ?? assignment resolves the service only while the cache is null, so a null
                // setting is looked up again on every read.
                return _editorStyleTemplate ?? (_editorStyleTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().EditorStyleTemplate);
            }
        }

        private string InitialDescriptionTemplate
        {
            get
            {
                return _initialDescriptionTemplate ?? (_initialDescriptionTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().MeetingInitialDescriptionAndCommentTemplate);
            }
        }
    }
}
