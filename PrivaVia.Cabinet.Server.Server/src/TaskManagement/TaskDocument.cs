/*
 * Maps rows of the TaskGuideTaskDocument table, each linking a document template, named by its
 * external id, to one task item, and reads and creates them through a generic handler. A document
 * is built with its template fields, then given its parent item through RegisterExternals, and
 * only RegisterForeignKeys copies the parent's id into TaskGuideTaskItem_Id, which stays 0 until
 * then. The template node is resolved on demand through DocHandler rather than stored. The handler
 * returns the documents of one item or of every item in a task guide.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Document template attached to a task item; BaseTypeRelationColumn names the column linking
    /// it to its item.
    /// </summary>
    [Relation("TaskGuideTaskDocument", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public class TaskDocument
    {
        /// <summary>
        /// Shared localizing formatter for user-facing messages; arguments fill placeholders such
        /// as {0} as in string.Format.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }
        public long TaskGuideTaskItem_Id { get; protected set; }
        public string DataField { get; protected set; }
        public string Title { get; protected set; }
        public string TemplateExternalId { get; protected set; }
        public string ItemKey { get; protected set; }
        public string Name { get; protected set; }
        public bool? ShowPDF { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public TaskGuideItem Parent { get; protected set; }


        public TaskDocument() { }

        public TaskDocument(string dataField, string title, string templatePath, string itemKey, string name, bool? showPDF)
        {
            DataField = dataField;
            Title = title;
            // The constructor's templatePath argument is stored as the external id that
            // GetTemplateNodeId looks up.
            TemplateExternalId = templatePath;
            ItemKey = itemKey;
            Name = name;
            ShowPDF = showPDF;
        }

        /// <summary>
        /// Resolves the stored external id to a template node; an unknown id raises
        /// MissingResourceException instead of returning a default.
        /// </summary>
        public long GetTemplateNodeId()
        {
            var publicTemplateNodeIdFromExternalId = DocHandler.GetPublicTemplateNodeIdFromExternalId(TemplateExternalId);
            if (publicTemplateNodeIdFromExternalId == null)
            {
                throw new MissingResourceException(_("Could not find document template with external id '{0}'.", this.TemplateExternalId));
            }
            return publicTemplateNodeIdFromExternalId.Value;
        }

        /// <summary>
        /// Must be called before RegisterForeignKeys, which reads Parent.Id; the parent must
        /// already have its id.
        /// </summary>
        public void RegisterExternals(TaskGuideItem parent)
        {
            Parent = parent;
        }

        public void RegisterForeignKeys()
        {
            // Throws NullReferenceException when Parent is still null because RegisterExternals
            // was not called.
            TaskGuideTaskItem_Id = Parent.Id;
        }
    }

    public class TaskDocumentHandler
    {
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(MailReceiverHandler));
        protected GenericHandler<TaskDocument> Handler { get; set; }

        public TaskDocumentHandler()
        {
            Handler = new GenericHandler<TaskDocument>();
        }

        public void Save(TaskDocument document)
        {
            // The value returned by Create is not passed on, so this Save gives the caller nothing
            // back.
            Handler.Create(document);
        }

        public List<TaskDocument> GetDocumentsForTask(long itemId)
        {
            // Ordered by Id, so documents come back in insertion order.
            var documents = Handler.Read("TaskGuideTaskItem_Id = @itemId", new { itemId }, -1, "Id");
            return documents;
        }

        public List<TaskDocument> GetDocumentsForTaskGuide(long taskGuideId)
        {
            // The subquery takes in every item of the task guide; results are sorted by Id across
            // all items, not grouped per item.
            var documents = Handler.Read("TaskGuideTaskItem_Id in (select Id from TaskGuideItem where TaskGuide_Id = @taskGuideId)", new { taskGuideId }, -1, "Id");
            return documents;
        }
    }
}
