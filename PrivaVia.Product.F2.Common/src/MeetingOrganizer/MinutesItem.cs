/*
 * Maps one minutes entry tied to an agenda item, with conclusion, recommendation and finalizing
 * data. HtmlConclusion presents the conclusion as HTML in the same way as
 * MeetingComponent.HtmlComment. The initial text comes from the same shared setting as the meeting
 * comment template. Both templates are resolved once per instance and cached.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MinutesItem")]
    public class MinutesItem : GenericBase
    {
        private string _editorStyleTemplate;
        private string _initialConclusionTemplate;
        private string EditorStyleTemplate => _editorStyleTemplate ?? (_editorStyleTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().EditorStyleTemplate);
        private string InitialConclusionTemplate => _initialConclusionTemplate ?? (_initialConclusionTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().MeetingInitialDescriptionAndCommentTemplate);
        
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "Minutes_Id")]
        public long MinutesId { get; set; }

        [Mapping(ColumnName = "AgendaItem_Id")]
        public long AgendaItemId { get; set; }

        public string Conclusion { get; set; }

        /// <summary>
        /// Not a column; a null Conclusion yields the initial template, empty or plain text is
        /// wrapped, and text containing "&lt;html" in any case is returned unchanged.
        /// </summary>
        [Mapping(Field.Ignored)]
        public string HtmlConclusion 
        { 
            get 
            {
                // An empty string is not null, so it is wrapped with the false flag instead of
                // being replaced by the template.
                if (string.IsNullOrEmpty(Conclusion) || Conclusion.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) == -1)
                    return Conclusion == null ? HtmlUtil.FixHtmlAndAddHtmlPrefix(InitialConclusionTemplate, true, string.Empty, EditorStyleTemplate) : HtmlUtil.FixHtmlAndAddHtmlPrefix(Conclusion, false, string.Empty, EditorStyleTemplate);

                return Conclusion;
            }
            set
            {
                Conclusion = value;
            }
        }

        public string Recommendation { get; set; }

        public int? FinalizedBy { get; set; }

        public DateTime? FinalizedDate { get; set; }

        public MinutesItem()
        {
        }

        /// <summary>
        /// Fills this instance from copyFrom using the copy helper inherited from GenericBase.
        /// </summary>
        public MinutesItem(MinutesItem copyFrom)
        {
            CopyAllUsingIL(this, copyFrom);
        }
        
    }
}
