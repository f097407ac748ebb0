/*
 * Stores and loads FormDocument rows through a GenericHandler built in the constructor. Create
 * inserts a row, Update writes one back, and GetFromFormId reads every row whose Form_Id matches.
 * A row links to its form only if RegisterForeignKeys was called on the document before Create.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class FormDocumentHandler
    {
        protected static readonly ILog logger = LogManager.GetLogger(typeof(FormDocumentHandler));

        protected GenericHandler<FormDocument> Handler { get; set; }

        public FormDocumentHandler()
        {
            this.Handler = new GenericHandler<FormDocument>();
        }

        /// <summary>
        /// Returns the generated auto-increment key.
        /// </summary>
        public long Create(FormDocument document)
        {
            return (long)this.Handler.Create(document);
        }

        public void Update(FormDocument document)
        {
            this.Handler.Update(document);
        }

        public List<FormDocument> GetFromFormId(long formId)
        {
            // Ordered by Id so documents come back in creation order.
            return this.Handler.Read("Form_Id = @param1", new Dictionary<string, object> { { "@param1", formId } }, 0, orderBy: "Id asc");
        }
    }
}
