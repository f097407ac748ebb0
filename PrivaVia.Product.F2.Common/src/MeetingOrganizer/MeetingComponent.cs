/*
 * Maps a meeting component row, such as minutes, to its database columns. Comment holds the stored
 * text, and HtmlComment returns it as HTML. When the stored text is not HTML, HtmlComment wraps it
 * with the editor style template. Both templates are resolved from the shared settings service on
 * first use and cached on the instance.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MeetingComponent")]
    public class MeetingComponent
    {
        private string _editorStyleTemplate;
        private string _initialCommentTemplate;
        /// <summary>
        /// The value is cached after the first lookup; a null setting is looked up again on every
        /// access because of the null check.
        /// </summary>
        private string EditorStyleTemplate => _editorStyleTemplate ?? (_editorStyleTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().EditorStyleTemplate);
        private string InitialCommentTemplate => _initialCommentTemplate ?? (_initialCommentTemplate = ObjectContainer.PrivaViaInstance.Resolve<ISharedSettingsService>().MeetingInitialDescriptionAndCommentTemplate);
        
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        [Mapping(ColumnName = "Meeting_Id")]
        public long MeetingId { get; set; }

        public int VersionNumber { get; set; }

        [Mapping(ColumnName = "AssociatedF2Dossier_Id")]
        public long? AssociatedDossierId { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Not a database column; a null Comment yields the initial template, empty or plain text
        /// is wrapped, and text already containing "&lt;html" in any case is returned unchanged.
        /// </summary>
        [Mapping(Field.Ignored)]
        public string HtmlComment
        {
            get 
            {
                // An empty string is not null, so it is wrapped as a comment with the false flag
                // rather than replaced by the initial template.
                if (string.IsNullOrEmpty(Comment) || Comment.IndexOf("<html", StringComparison.InvariantCultureIgnoreCase) == -1)
                    return Comment == null ? HtmlUtil.FixHtmlAndAddHtmlPrefix(InitialCommentTemplate, true, string.Empty, EditorStyleTemplate) : HtmlUtil.FixHtmlAndAddHtmlPrefix(Comment, false, string.Empty, EditorStyleTemplate);
                return Comment;
            }
            // The setter stores the value as given, with no HTML conversion.
            set
            {
                Comment = value;
            }
        }

        public MeetingComponentType ComponentType { get; set; }

        public MeetingComponent()
        {
        }

        /// <summary>
        /// A null source leaves every property at its default; otherwise properties are copied by
        /// reflection.
        /// </summary>
        public MeetingComponent(MeetingComponent meetingComponent)
        {
            if (meetingComponent != null)
                ReflectionHelper.MapPropertiesRecursive(meetingComponent, this);
        }
    }
}
