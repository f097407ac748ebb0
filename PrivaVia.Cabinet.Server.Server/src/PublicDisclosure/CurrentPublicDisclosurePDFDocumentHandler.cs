using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
    /// <summary>
    /// Maps to the CurrentPublicDisclosurePDFDocument table; Id is assigned by the database on
    /// insert.
    /// </summary>
    [Relation("CurrentPublicDisclosurePDFDocument")]
    public class CurrentPublicDisclosurePDFDocument
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long PublicDisclosureId { get; set; }

        public long PDFDocumentNodeId { get; set; }

        /// <summary>
        /// Null when the PDF document is not tied to a case.
        /// </summary>
        public long? CaseNodeId { get; set; }
    }

    /// <summary>
    /// Class to manage the Current Public Disclosure PDF Documents
    /// </summary>
    public class CurrentPublicDisclosurePDFDocumentHandler
    {
        /// <summary>
        /// Localizer shorthand so texts can be written as _("...").
        /// </summary>
        static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Logs under the PublicDisclosureHandler type, so entries from this class appear in that
        /// logger's output.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PublicDisclosureHandler));

        /// <summary>
        /// Stores the CurrentUser that is accessing the handler.
        /// </summary>
        private readonly ICurrentUserInformation CurrentUserInformation;

        /// <summary>
        /// All reads, creates and deletes go through this one generic handler bound to the
        /// CurrentPublicDisclosurePDFDocument relation.
        /// </summary>
        private readonly GenericHandler<CurrentPublicDisclosurePDFDocument> Handler = new GenericHandler<CurrentPublicDisclosurePDFDocument>();

        /// <summary>
        /// Creates a new CurrentPublicDisclosurePDFDocumentHandler.
        /// </summary>
        public CurrentPublicDisclosurePDFDocumentHandler()
        {
            // The current user is resolved once, when the handler is constructed, so one instance
            // keeps that user for its whole lifetime.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        }

        /// <summary>
        /// Gets the list of CurrentPublicDisclosurePDFDocuments for a single public disclosure
        /// </summary>
        /// <param name="publicDisclosureId">The id of the public disclosure</param>
        /// <returns>A list of all the documents in the public disclosure</returns>
        public List<CurrentPublicDisclosurePDFDocument> GetPublicDisclosurePDFDocuments(long publicDisclosureId)
        {
            // An unknown id gives an empty list rather than an error.
            return Handler.Read("PublicDisclosureId = @param1", publicDisclosureId);
        }

        /// <summary>
        /// Creates a new entry in the CurrentPublicDisclosurePDFDocument
        /// </summary>
        /// <param name="publicDisclosureId">The id of the public disclosure</param>
        /// <param name="pdfDocumentNodeId">The nodeId of the mother document</param>
        /// <param name="caseNodeId">The CaseNodeId of the mother document</param>
        public void CreatePDFDocument(long publicDisclosureId, long pdfDocumentNodeId, long? caseNodeId)
        {
            Handler.Create(new CurrentPublicDisclosurePDFDocument()
            {
                PublicDisclosureId = publicDisclosureId,
                PDFDocumentNodeId = pdfDocumentNodeId,
                CaseNodeId = caseNodeId

            });
        }

        /// <summary>
        /// Deletes the CurrentPublicDisclosurePDFDocument entry based on the NodeId of the mother document
        /// </summary>
        /// <param name="docNodeId"></param>
        public void DeletePDFDocument(long docNodeId)
        {
            // Deletes by PDF document node id across every public disclosure, not only one, so
            // each matching row goes.
            Handler.Delete("PDFDocumentNodeId = @param1", docNodeId);
        }
    }
}
