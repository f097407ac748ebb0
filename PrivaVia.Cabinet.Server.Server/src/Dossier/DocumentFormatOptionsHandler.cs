/*
 * Stores per-document attachment format options that belong to a dossier mail options record,
 * through a generic database handler. Both save paths upsert by looking up the rows already stored
 * for the mail options id and matching on document id, creating when none matches and updating the
 * match otherwise. The remaining methods read by id, by mail options id or by document id. The
 * parameterless constructor takes the current user from the object container.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;

namespace PrivaVia.Cabinet.Server.Server.Dossier
{
    public class DocumentFormatOptionsHandler
    {
        private GenericHandler<DocumentFormatOptions> Handler;

        private EsdhUserInfo CurrentUser;

        public DocumentFormatOptionsHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo) { }

        public DocumentFormatOptionsHandler(EsdhUserInfo currentUser)
        {
            CurrentUser = currentUser;
            Handler = new GenericHandler<DocumentFormatOptions>();
        }

        /// <summary>
        /// The existing rows are read once before the loop, so two entries for the same new
        /// document in one list each produce a create. A match only has its attachment format
        /// updated, while a new row is first stamped with mailOptionsId.
        /// </summary>
        public void SaveList(long mailOptionsId, List<DocumentFormatOptions> formatOptionsList)
        {
            var existingFormatOptionsForMailOptions = GetFormatOptionsForMailOptions(mailOptionsId);
            foreach (var formatOption in formatOptionsList)
            {
                var existingFormatOption = existingFormatOptionsForMailOptions.Where(fo => fo.Documents_DocumentId == formatOption.Documents_DocumentId).FirstOrDefault();
                if (existingFormatOption == null)
                {
                    formatOption.SetMailOptionsId(mailOptionsId);
                    Handler.Create(formatOption);
                }
                else
                {
                    existingFormatOption.UpdateFormatOption(formatOption.DocumentAttachmentFormat);
                    Handler.Update(existingFormatOption);
                }


            }
        }

        /// <summary>
        /// Unlike SaveList, this relies on the DossierMailOptions_Id already set on formatOption
        /// and does not stamp it. A match copies details via UpdateFormatOptionDetails and returns
        /// the existing id; otherwise the created id is returned.
        /// </summary>
        public long Save(DocumentFormatOptions formatOption)
        {
            var existingFormatOptionsForMailOptions = GetFormatOptionsForMailOptions(formatOption.DossierMailOptions_Id);
            var existingFormatOption = existingFormatOptionsForMailOptions.Where(fo => fo.Documents_DocumentId == formatOption.Documents_DocumentId).FirstOrDefault();
            if (existingFormatOption == null)
            {
               return (long)Handler.Create(formatOption);
            }
            else
            {
                existingFormatOption.UpdateFormatOptionDetails(formatOption);
                Handler.Update(existingFormatOption);
                return existingFormatOption.Id;
            }
        }
        
        public DocumentFormatOptions Get(long id)
        {
            return Handler.Get(id);
        }

        public List<DocumentFormatOptions> GetFormatOptionsForMailOptions(long mailOptionsId)
        {
            // Parameterized filter; returns every row for the mail options record, and SaveList
            // and Save match against this list.
            return Handler.Read(@"DossierMailOptions_Id = @mailOptionsId", new { mailOptionsId = mailOptionsId });
        }

        /// <summary>
        /// Returns the first row the query yields for the document, or null when none exist; the
        /// query sets no order, so with several rows the choice is not defined here.
        /// </summary>
        public DocumentFormatOptions GetFormatOptionsForDocument(long DocumentId)
        {
            List<DocumentFormatOptions> formatoption = Handler.Read(@"Documents_DocumentId = @DocumentId", new { DocumentId = DocumentId });
            if (formatoption != null && formatoption.Count > 0)
            {
                return formatoption[0];
            }

            return null;

        }

    }

}
